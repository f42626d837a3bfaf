// Stand-in for a BD-series IP camera (model BD4330, brand www.peldatro.ru, its motion detector on) as 015 Peldatro.BDSeries.Camera talks to
// it, on 127.0.0.1: HTTP with Basic authorization answering /cgi-bin/admin/privacy.cgi ("login:password:1") and
// /cgi-bin/admin/param.cgi (action=list&group=..: "root.Group.Key=value" lines; action=update&Key=value: "OK"),
// keeping /cgi-bin/admin/eventdata.cgi open for the lines SendEvent gives, other CGIs with "OK"; RTSP on the path of
// each stream (h264, mjpeg) sending H.264 key frames interleaved on the RTSP connection (25 a second); and the search
// of Peldatro.BDSeries.CameraFinder: a "search" datagram on the search port (on every address, where the finder's
// broadcast arrives) is answered to the sender's address at ReplyPort with "Key=Value" lines of the camera.
// Run: mono BDSeriesDevice.exe [httpPort [rtspPort [searchPort [login [password]]]]]  (defaults 8080 8554 6666 admin admin).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using StandIns;

namespace BDSeriesDevice
{
    public class BdCamera : IDisposable
    {
        private readonly TcpListener http, rtsp;
        private readonly UdpClient search;
        private readonly string login, password;
        private readonly List<NetworkStream> monitors = new List<NetworkStream>();

        /// <summary>The camera's parameters by full name ("root.Brand.ProdShortName"), names compared without case.</summary>
        public readonly Dictionary<string, string> Params = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Request lines received over HTTP and RTSP, e.g. "GET /cgi-bin/admin/privacy.cgi", "PLAY rtsp://...".</summary>
        public readonly List<string> Requests = new List<string>();
        /// <summary>Port the search answers go to (the finder's receive port).</summary>
        public int ReplyPort = 6667;

        public int HttpPort { get { return ((IPEndPoint)http.LocalEndpoint).Port; } }
        public int RtspPort { get { return ((IPEndPoint)rtsp.LocalEndpoint).Port; } }
        public int SearchPort { get { return ((IPEndPoint)search.Client.LocalEndPoint).Port; } }

        public BdCamera(string login, string password, int httpPort = 0, int rtspPort = 0, int searchPort = 0)
        {
            this.login = login;
            this.password = password;
            http = new TcpListener(IPAddress.Loopback, httpPort);
            rtsp = new TcpListener(IPAddress.Loopback, rtspPort);
            http.Start();
            rtsp.Start();
            search = new UdpClient(new IPEndPoint(IPAddress.Any, searchPort));
            foreach (string line in new[] {
                "Brand.WebURL=www.peldatro.ru", "Brand.ProdShortName=BD4330", "Network.eth0.MACAddress=00:12:AB:34:CD:56",
                "Network.HostName=BDCam", "Properties.Firmware.Version=bw20140910NSA", "Network.RTSP.Port=" + RtspPort,
                "Network.HTTP.MjpegPort=" + HttpPort, "Properties.Image.Format=mjpeg,h264", "Properties.Image.Resolution=1080p,720p,d1,cif",
                "Properties.Image.MultiStream.TVSystem=0", "Properties.Image.MultiStream.M0=1080p", "Properties.Image.MultiStream.M1=1080p,d1",
                "Image.I0.Appearance.Resolution=d1,1080p", "Image.I0.Appearance.Compression=30", "Image.I0.Appearance.MjpegQfactor=50",
                "Image.I0.Appearance.H264Bitrate=4096", "Image.I0.Appearance.H264Compression=30", "Image.I0.RateControl.H264Mode=vbr",
                "Image.I0.Appearance.Rotation=0", "ImageSource.I0.Video.DetectedType=pal", "Framerate.H264=25", "Framerate.Mjpeg=25",
                "Frameskip.H264=0", "Frameskip.Mjpeg=0", "ImageSource.I0.Sensor.Exposure=auto", "ImageSource.I0.Sensor.Exposure.MinShutterSpeed=1_50",
                "ImageSource.I0.Sensor.Exposure.MaxShutterGain=30", "ImageSource.I0.Sensor.WhiteBalance=auto",
                "ImageSource.I0.Sensor.WhiteBalance.Rgain=50", "ImageSource.I0.Sensor.WhiteBalance.Bgain=50", "ImageSource.I0.Sensor.Brightness=50",
                "ImageSource.I0.Sensor.Contrast=50", "ImageSource.I0.Sensor.Saturation=50", "ImageSource.I0.Sensor.Sharpness=50",
                "AudioSource.A0.BitRate=ulaw", "Audio.DuplexMode=full", "Input.NbrOfInputs=1", "Output.NbrOfOutputs=1", "Event.E0.Enabled=no",
                "Motion.Sensitivity=50", "Motion.DetectionLevel=50", "Event.E1.Enabled=yes",
                "Network.BootProto=none", "Network.SubnetMask=255.0.0.0", "Network.DefaultRouter=127.0.0.1", "Network.DNSServer1=127.0.0.1",
                "Network.DNSServer2=", "Network.Port=" + HttpPort, "Network.PPPoE.Username=", "Network.PPPoE.Password=", "Network.PPPoE.IPAddress=",
                "DDNS.Enabled=no", "DDNS.Provider=DynDNS.org(Dynamic)", "DDNS.HostName=", "DDNS.Login=", "DDNS.Password=" })
            {
                int eq = line.IndexOf('=');
                Params["root." + line.Substring(0, eq)] = line.Substring(eq + 1);
            }
            DeviceServer.ListenHttp(http, ServeHttp);
            DeviceServer.Listen(rtsp, client => DeviceServer.ServeRtsp(client.GetStream(), "4330", url => DeviceServer.H264Sdp("BD"), DeviceServer.SendH264,
                head => { lock (Requests) Requests.Add(head); }));
            DeviceServer.AnswerDatagrams(search, "search", search, from => new IPEndPoint(from.Address, ReplyPort), SearchReply);
        }

        public string[] Received()
        {
            lock (Requests)
                return Requests.ToArray();
        }

        private void ServeHttp(NetworkStream stream, string head)
        {
            string target = head.Substring(0, head.IndexOf("\r\n")).Split(' ')[1];
            string path = target.Split('?')[0];
            lock (Requests)
                Requests.Add("GET " + target);

            string status = "200 OK", body = "OK\r\n";
            if (!head.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(login + ":" + password))))
            {
                status = "401 Unauthorized";
                body = "Authentication Error: Access denied, authentication error\r\n";
            }
            else if (path == "/cgi-bin/admin/eventdata.cgi")
            {
                DeviceServer.Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nConnection: close\r\n\r\n"));
                lock (monitors)
                    monitors.Add(stream);
                while (stream.ReadByte() >= 0) { }
                lock (monitors)
                    monitors.Remove(stream);
                return;
            }
            else if (path == "/cgi-bin/admin/privacy.cgi")
                body = login + ":" + password + ":1\r\n";
            else if (path == "/cgi-bin/admin/param.cgi")
                body = Param(target.Contains("?") ? target.Substring(target.IndexOf('?') + 1) : "");
            byte[] bytes = Encoding.Default.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/plain\r\nContent-Length: "
                + Encoding.Default.GetByteCount(body) + "\r\nConnection: close\r\n\r\n" + body);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Sends a line to the open event monitors (eventdata.cgi), e.g. "Motion:Level=80;Triggered=1".
        /// </summary>
        public void SendEvent(string line)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(line + "\r\n");
            lock (monitors)
                foreach (NetworkStream monitor in monitors)
                    DeviceServer.Write(monitor, bytes);
        }

        public int MonitorCount
        {
            get { lock (monitors) return monitors.Count; }
        }

        private string Param(string query)
        {
            var pairs = query.Split('&').Where(p => p.Length > 0).Select(p => Uri.UnescapeDataString(p).Split(new[] { '=' }, 2)).ToList();
            var body = new StringBuilder();
            lock (Params)
            {
                if (pairs.Any(p => p[0] == "action" && p[1] == "update"))
                {
                    foreach (var p in pairs.Where(p => p[0] != "action"))
                        Params["root." + p[0]] = p.Length > 1 ? p[1] : "";
                    return "OK\r\n";
                }
                foreach (string group in pairs.Where(p => p[0] == "group").Select(p => "root." + p[1]))
                    foreach (var item in Params.Where(i => i.Key.Equals(group, StringComparison.OrdinalIgnoreCase)
                        || i.Key.StartsWith(group + ".", StringComparison.OrdinalIgnoreCase)))
                        body.Append(item.Key + "=" + item.Value + "\r\n");
            }
            return body.ToString();
        }

        private byte[] SearchReply()
        {
            return Encoding.ASCII.GetBytes("MACAddress=" + Params["root.Network.eth0.MACAddress"] + "\r\nIPAddress=127.0.0.1\r\nPort=" + HttpPort
                + "\r\nNetmask=255.0.0.0\r\nGateway=127.0.0.1\r\nDNSAddress=127.0.0.1\r\nModelName=" + Params["root.Brand.ProdShortName"]
                + "\r\nProject=IPCAM\r\nUniqueDeviceName=" + Params["root.Network.HostName"] + "\r\n");
        }

        public void Dispose()
        {
            http.Stop();
            rtsp.Stop();
            search.Close();
        }
    }
}
