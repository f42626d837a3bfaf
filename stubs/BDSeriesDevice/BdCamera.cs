// Stand-in for a BD-series IP camera (model BD4330, brand www.peldatro.ru, its motion detector on, with one zone) as 015 Peldatro.BDSeries.Camera talks to
// it, on 127.0.0.1: HTTP with Basic authorization of the users it keeps, answering /cgi-bin/admin/userinfo.cgi
// ("name:password" lines), /cgi-bin/admin/privacy.cgi (a "Username:Dido:Camset:Talk:Listen" head, then a line a
// user, "admin:1:1:1:1"), /cgi-bin/admin/pwdgrp.cgi (action=add|update|remove&user=&pwd=&sgrp=dido:camctrl:talk:listen),
// /cgi-bin/admin/param.cgi (action=list&group=..: "root.Group.Key=value" lines; action=update&Key=value: "OK"),
// /cgi-bin/date.cgi?system_hostname= (its Network.HostName), /cgi-bin/admin/date.cgi (action=set&year=..&second=;
// action=get: its clock, "Dec 14, 2026 10:11:12"), keeping /cgi-bin/admin/eventdata.cgi open for the lines SendEvent
// gives (until EndMonitors closes it), other CGIs with "OK"; the talk RTP packets on UDP TalkPort (7878, where the driver sends them when the
// stream names no port), their sound kept; RTSP on the path of
// each stream (h264, mjpeg) sending H.264 key frames interleaved on the RTSP connection (25 a second) and the sound of
// its microphone (a 500 Hz tone in G.711 mu-law, 8000 Hz, as AudioSource.A0.BitRate says, 40 ms a packet); and the search
// of Peldatro.BDSeries.CameraFinder: a "search" datagram on the search port (on every address, where the finder's
// broadcast arrives) is answered to the sender's address at ReplyPort with "Key=Value" lines of the camera.
// Run: mono BDSeriesDevice.exe [httpPort [rtspPort [searchPort [login [password]]]]]  (defaults 8080 8554 6666 admin admin).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using StandIns;

namespace BDSeriesDevice
{
    public class BdCamera : IDisposable
    {
        private readonly TcpListener http, rtsp;
        private readonly UdpClient search, talk;
        private readonly List<NetworkStream> monitors = new List<NetworkStream>();
        private readonly MemoryStream talkSound = new MemoryStream();
        private TimeSpan clock;

        /// <summary>The users by name: their password and groups ("dido:camctrl:talk:listen").</summary>
        public readonly Dictionary<string, string[]> Users = new Dictionary<string, string[]>();

        /// <summary>The camera's parameters by full name ("root.Brand.ProdShortName"), names compared without case.</summary>
        public readonly Dictionary<string, string> Params = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Request lines received over HTTP and RTSP, e.g. "GET /cgi-bin/admin/privacy.cgi", "PLAY rtsp://...".</summary>
        public readonly List<string> Requests = new List<string>();
        /// <summary>Port the search answers go to (the finder's receive port).</summary>
        public int ReplyPort = 6667;

        public int HttpPort { get { return ((IPEndPoint)http.LocalEndpoint).Port; } }
        public int RtspPort { get { return ((IPEndPoint)rtsp.LocalEndpoint).Port; } }
        public int SearchPort { get { return ((IPEndPoint)search.Client.LocalEndPoint).Port; } }

        public BdCamera(string login, string password, int httpPort = 0, int rtspPort = 0, int searchPort = 0, int talkPort = 7878)
        {
            Users[login] = new[] { password, "dido:camctrl:talk:listen" };
            http = new TcpListener(IPAddress.Loopback, httpPort);
            rtsp = new TcpListener(IPAddress.Loopback, rtspPort);
            http.Start();
            rtsp.Start();
            search = DeviceServer.SharedUdp(searchPort);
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
                "ImageSource.I0.Sensor.Contrast=50", "ImageSource.I0.Sensor.ColorLevel=50", "ImageSource.I0.Sensor.Sharpness=50",
                "AudioSource.A0.BitRate=ulaw", "Audio.DuplexMode=full", "Input.NbrOfInputs=1", "Output.NbrOfOutputs=1", "Event.E0.Enabled=no",
                "Motion.Sensitivity=50", "Motion.DetectionLevel=50", "Event.E1.Enabled=yes",
                "Motion.M0.Enabled=yes", "Motion.M0.Left=5", "Motion.M0.Top=5", "Motion.M0.Right=20", "Motion.M0.Bottom=15",
                "Network.BootProto=none", "Network.SubnetMask=255.0.0.0", "Network.DefaultRouter=127.0.0.1", "Network.DNSServer1=127.0.0.1",
                "Network.DNSServer2=", "Network.Port=" + HttpPort, "Network.PPPoE.Username=", "Network.PPPoE.Password=", "Network.PPPoE.IPAddress=",
                "DDNS.Enabled=no", "DDNS.Provider=DynDNS.org(Dynamic)", "DDNS.HostName=", "DDNS.Login=", "DDNS.Password=",
                "Event.E2.Enabled=no", "Input.I0.Trig=open", "Output.O0.Trig=open", "Time.SynSource=NTP", "Time.TimeZone=GMT",
                "Time.NTP.Server=", "Time.NTP.Update=0", "SMTP.FromEmail=", "SMTP.MailServer1=", "SMTP.MailServer1Port=25",
                "SMTP.MailServer1.EmailTo=", "SMTP.MailServer2=", "SMTP.MailServer2Port=25", "SMTP.MailServer2.EmailTo=", "SMTP.Authentication.A1.Username=", "SMTP.Authentication.A1.Password=",
                "SMTP.Authentication.A2.Username=", "SMTP.Authentication.A2.Password=", "Network.RTP.R0.VideoAddress=0.0.0.0",
                "Network.RTP.R0.AudioAddress=0.0.0.0", "Network.RTP.R0.MpegVideoPort=0", "Network.RTP.R0.H264VideoPort=0",
                "Network.RTP.R0.H264VideoPort2=0", "Network.RTP.R0.MjpegVideoPort=0", "Network.RTP.R0.AudioPort=0", "Network.RTP.R0.TTL=15",
                "Image.I0.Text.String=", "Image.I0.Text.TextEnabled=no", "Image.I0.Text.DateEnabled=no", "Image.I0.Text.ClockEnabled=no",
                "Image.I0.Text.Color=white", "Image.I0.Text.BGColor=black", "Network.UPnP.Enabled=no", "Network.UPnP.FriendlyName=BDCam",
                "Network.UPnP.NATTraversal.Enabled=no", "Recording.R0.Enabled=no", "Recording.R0.StartTime=00:00",
                "Recording.R0.Duration=24:00", "Recording.R0.WeekDays=127" }
                // the FTP servers (EventServers) and the actions of the input (E0), motion (E1) and tamper (E2) events
                .Concat(new[] { "F0", "F1" }.SelectMany(f => new[] { "Address=", "Login=", "Password=", "UploadPath=", "Port=21", "Passive=no" }
                    .Select(k => "EventServers.FTP." + f + "." + k)))
                .Concat(new[] { "E0", "E1", "E2" }.SelectMany(e => new[] { "FileName=", "Suffix=0", "MaxSequenceNumber=0", "A0.Enabled=no",
                    "A1.Enabled=no", "A1.Server=F0", "A2.Enabled=no", "A2.EmailTo=", "A2.EmailTo2=", "A3.Enabled=no", "A3.Server=F0",
                    "A4.Enabled=no", "A4.EmailTo=", "A4.EmailTo2=", "A3.IncludeBestEffort=no", "A3.PreFrame=0", "A3.PostFrame=0",
                    "A3.BestEffortDuration=0", "A3.BestEffortInterval=1", "A4.IncludeBestEffort=no", "A4.PreFrame=0", "A4.PostFrame=0",
                    "A4.BestEffortDuration=0", "A4.BestEffortInterval=1", "A5.Enabled=no", "A5.Function=0", "A5.FunctionLine=0",
                    "A5.DwellTime=0", "A6.Enabled=no", "A6.PreTime=0", "A6.BestEffortInterval=1" }
                    .Select(k => "Event." + e + "." + (k.StartsWith("A") ? "Actions." : "") + k))))
            {
                int eq = line.IndexOf('=');
                Params["root." + line.Substring(0, eq)] = line.Substring(eq + 1);
            }
            DeviceServer.ListenHttp(http, ServeHttp);
            DeviceServer.Listen(rtsp, client => DeviceServer.ServeRtsp(client.GetStream(), "4330", url => DeviceServer.H264Sdp("BD")
                + "m=audio 0 RTP/AVP 0\r\na=rtpmap:0 PCMU/8000\r\na=control:trackID=2\r\n", (send, channel) =>
                {
                    // the sound on the channel of the last track set up (the audio, listed after the video), the pictures on the first
                    new Thread(() => { try { SendSound(send, channel); } catch (Exception) { } }) { IsBackground = true }.Start();
                    DeviceServer.SendH264(send, 0);
                }, head => { lock (Requests) Requests.Add(head); }));
            DeviceServer.AnswerDatagrams(search, "search", search, from => new IPEndPoint(from.Address, ReplyPort), SearchReply);
            talk = new UdpClient();
            talk.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            talk.Client.Bind(new IPEndPoint(IPAddress.Loopback, talkPort));
            new Thread(() =>
            {
                try
                {
                    for (IPEndPoint from = null; ; )
                    {
                        byte[] packet = talk.Receive(ref from);
                        int header = 12 + 4 * (packet[0] & 0x0F);
                        lock (talkSound)
                            talkSound.Write(packet, header, Math.Max(0, packet.Length - header));
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>The sound of the talk packets received so far, as the driver encoded it.</summary>
        public byte[] Talk { get { lock (talkSound) return talkSound.ToArray(); } }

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
            var query = DeviceServer.Query(target);
            Func<string, string> arg = name => query.ContainsKey(name) ? query[name] : "";
            bool authorized;
            lock (Users)
                authorized = Users.Any(u => head.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(u.Key + ":" + u.Value[0]))));
            if (!authorized)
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
            else if (path == "/cgi-bin/admin/userinfo.cgi")
                lock (Users)
                    body = string.Concat(Users.Select(u => u.Key + ":" + u.Value[0] + "\r\n"));
            else if (path == "/cgi-bin/admin/privacy.cgi")
                lock (Users)
                    body = "Username:Dido:Camset:Talk:Listen\r\n" + string.Concat(Users.Select(u => u.Key + string.Concat(
                        new[] { "dido", "camctrl", "talk", "listen" }.Select(g => u.Value[1].Split(':').Contains(g) ? ":1" : ":0")) + "\r\n"));
            else if (path == "/cgi-bin/admin/pwdgrp.cgi")
                lock (Users)
                {
                    string user = arg("user");
                    if (arg("action") == "remove")
                        Users.Remove(user);
                    else if (arg("action") == "add" || Users.ContainsKey(user))
                        Users[user] = new[] { arg("pwd"), query.ContainsKey("sgrp") || !Users.ContainsKey(user) ? arg("sgrp") : Users[user][1] };
                }
            else if (path == "/cgi-bin/date.cgi" && query.ContainsKey("system_hostname"))
                lock (Params)
                    Params["root.Network.HostName"] = arg("system_hostname");
            else if (path == "/cgi-bin/admin/date.cgi" && arg("action") == "set")
                clock = new DateTime(int.Parse(arg("year")), int.Parse(arg("month")), int.Parse(arg("day")), int.Parse(arg("hour")),
                    int.Parse(arg("minute")), int.Parse(arg("second"))) - DateTime.Now;
            else if (path == "/cgi-bin/admin/date.cgi")
                body = (DateTime.Now + clock).ToString("MMM d, yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "\r\n";
            else if (path == "/cgi-bin/admin/param.cgi")
                body = Param(target.Contains("?") ? target.Substring(target.IndexOf('?') + 1) : "");
            byte[] bytes = Encoding.Default.GetBytes("HTTP/1.1 " + status + (authorized ? "" : "\r\nWWW-Authenticate: Basic realm=\"BD\"") + "\r\nContent-Type: text/plain\r\nContent-Length: "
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

        /// <summary>
        /// Ends the open event monitors, as a camera that closes the eventdata.cgi stream.
        /// </summary>
        public void EndMonitors()
        {
            lock (monitors)
            {
                foreach (NetworkStream monitor in monitors)
                    monitor.Close();
                monitors.Clear();
            }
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
                    // a detector's sensitivity and detection level are shared by its areas: set through its first area, kept as the detector's
                    foreach (var p in pairs.Where(p => p[0] != "action"))
                        Params["root." + Regex.Replace(p[0], @"^(Motion\d*)\.M0\.(Sensitivity|DetectionLevel)$", "$1.$2")] = p.Length > 1 ? p[1] : "";
                    return "OK\r\n";
                }
                foreach (string group in pairs.Where(p => p[0] == "group").Select(p => "root." + p[1]))
                    foreach (var item in Params.Where(i => i.Key.Equals(group, StringComparison.OrdinalIgnoreCase)
                        || i.Key.StartsWith(group + ".", StringComparison.OrdinalIgnoreCase)))
                        body.Append(item.Key + "=" + item.Value + "\r\n");
            }
            return body.ToString();
        }

        /// <summary>
        /// The microphone's sound as AudioSource.A0.BitRate says (G.711 mu-law, 8000 Hz, mono): a 500 Hz tone, 320 samples
        /// (40 ms) an RTP packet of payload type 0, until sending fails. Each packet leaves at its timestamp's time from the
        /// stream's start, as a device's sound clock keeps time.
        /// </summary>
        private static void SendSound(Action<byte[]> send, int channel)
        {
            byte[] sound = DeviceServer.Tone(320);
            Stopwatch clock = Stopwatch.StartNew();
            for (int n = 0; ; n++)
            {
                send(DeviceServer.Rtp(channel, 0, n, (uint)(n * sound.Length), true, sound));
                Thread.Sleep((int)Math.Max(0, (n + 1) * 40 - clock.ElapsedMilliseconds));
            }
        }

        private byte[] SearchReply()
        {
            return DeviceServer.SearchAnswer(Params["root.Network.eth0.MACAddress"], HttpPort, Params["root.Brand.ProdShortName"], "IPCAM",
                Params["root.Network.HostName"]);
        }

        public void Dispose()
        {
            http.Stop();
            rtsp.Stop();
            search.Close();
            talk.Close();
        }
    }
}
