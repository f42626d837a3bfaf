// Stand-in for an N-series IP camera (device-protocols.md §7, §10): answers, on 127.0.0.1, the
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
using System.Threading;

namespace NSeriesDevice
{
    public class NSeriesDevice : IDisposable
    {
        private static readonly byte[] Sps = Convert.FromBase64String("Z00AH5WoFAFuQA==");
        private static readonly byte[] Pps = Convert.FromBase64String("aO48gA==");
        private readonly TcpListener http, rtsp;
        private readonly string authorization;
        private volatile bool stopped;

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
                "General.Network.eth0.BootProto=none", "General.Network.RTSP.Enabled=1",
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
            Serve(http, HandleHttp);
            Serve(rtsp, HandleRtsp);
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

        private void Serve(TcpListener listener, Action<NetworkStream> handle)
        {
            new Thread(() =>
            {
                while (!stopped)
                {
                    try
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => { using (client) try { handle(client.GetStream()); } catch (Exception) { } }) { IsBackground = true }.Start();
                    }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
        }

        private static string ReadHead(NetworkStream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0) return null;
                // RTCP and other interleaved data of the client: '$', channel, 16-bit length.
                if (b == '$' && head.Length == 0)
                {
                    stream.ReadByte();
                    int length = (stream.ReadByte() << 8) | stream.ReadByte();
                    for (int i = 0; i < length; i++) stream.ReadByte();
                    continue;
                }
                head.Append((char)b);
            }
            return head.ToString();
        }

        private static void Write(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        private void HandleHttp(NetworkStream stream)
        {
            string head = ReadHead(stream);
            if (head == null) return;
            lock (requests) requests.Add(head);
            string target = head.Split(' ')[1];
            if (!head.Split(new[] { "\r\n" }, StringSplitOptions.None).Any(h => h == "Authorization: " + authorization))
            {
                Write(stream, "HTTP/1.0 401 Unauthorized\r\nWWW-Authenticate: Basic realm=\"camera\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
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
            Write(stream, "HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
        }

        private void HandleRtsp(NetworkStream stream)
        {
            UdpClient udp = null;
            IPEndPoint client = null;
            string head;
            while ((head = ReadHead(stream)) != null)
            {
                lock (requests) requests.Add(head);
                string[] lines = head.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                string method = lines[0].Split(' ')[0], url = lines[0].Split(' ')[1];
                string cseq = "CSeq: " + lines.First(l => l.StartsWith("CSeq:", StringComparison.OrdinalIgnoreCase)).Substring(5).Trim() + "\r\n";
                int length = lines.Where(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)).Select(l => int.Parse(l.Substring(15).Trim())).FirstOrDefault();
                for (int i = 0; i < length; i++) stream.ReadByte();
                switch (method)
                {
                    case "OPTIONS":
                        Write(stream, "RTSP/1.0 200 OK\r\n" + cseq + "Public: OPTIONS, DESCRIBE, SETUP, PLAY, GET_PARAMETER, TEARDOWN\r\n\r\n");
                        break;
                    case "DESCRIBE":
                        string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=live\r\nc=IN IP4 0.0.0.0\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n"
                            + "a=rtpmap:96 H264/90000\r\na=framerate:25\r\na=fmtp:96 packetization-mode=1;sprop-parameter-sets="
                            + Convert.ToBase64String(Sps) + "," + Convert.ToBase64String(Pps) + "\r\na=control:trackID=1\r\n";
                        Write(stream, "RTSP/1.0 200 OK\r\n" + cseq + "Content-Base: " + url.TrimEnd('/') + "/\r\nContent-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp);
                        break;
                    case "SETUP":
                        string transport = lines.First(l => l.StartsWith("Transport:", StringComparison.OrdinalIgnoreCase));
                        if (transport.Contains("client_port="))
                        {
                            string ports = transport.Substring(transport.IndexOf("client_port=") + 12).Split(';')[0];
                            client = new IPEndPoint(IPAddress.Loopback, int.Parse(ports.Split('-')[0]));
                            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                            int serverPort = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
                            transport = "Transport: RTP/AVP;unicast;client_port=" + ports + ";server_port=" + serverPort + "-" + (serverPort + 1);
                        }
                        else
                            transport = "Transport: RTP/AVP/TCP;unicast;interleaved=0-1";
                        Write(stream, "RTSP/1.0 200 OK\r\n" + cseq + transport + "\r\nSession: 12345678;timeout=60\r\n\r\n");
                        break;
                    case "PLAY":
                        Write(stream, "RTSP/1.0 200 OK\r\n" + cseq + "Session: 12345678\r\nRange: npt=0.000-\r\n\r\n");
                        new Thread(() => SendVideo(stream, udp, client)) { IsBackground = true }.Start();
                        break;
                    case "TEARDOWN":
                        Write(stream, "RTSP/1.0 200 OK\r\n" + cseq + "\r\n");
                        if (udp != null) udp.Close();
                        return;
                    default:
                        Write(stream, "RTSP/1.0 200 OK\r\n" + cseq + "Session: 12345678\r\n\r\n");
                        break;
                }
            }
        }

        /// <summary>
        /// 25 intra frames a second (SPS, PPS and an IDR slice), interleaved on channel 0 or by UDP.
        /// </summary>
        private void SendVideo(NetworkStream stream, UdpClient udp, IPEndPoint client)
        {
            byte[] idr = new byte[64];
            idr[0] = 0x65;
            ushort sequence = 0;
            try
            {
                for (uint timestamp = 0; !stopped; timestamp += 3600)
                {
                    foreach (byte[] nal in new[] { Sps, Pps, idr })
                    {
                        byte[] packet = new byte[16 + nal.Length];
                        packet[0] = (byte)'$';
                        packet[2] = (byte)((12 + nal.Length) >> 8);
                        packet[3] = (byte)(12 + nal.Length);
                        packet[4] = 0x80;
                        packet[5] = (byte)(96 | (nal == idr ? 0x80 : 0));
                        packet[6] = (byte)(sequence >> 8);
                        packet[7] = (byte)sequence++;
                        for (int i = 0; i < 4; i++) packet[8 + i] = (byte)(timestamp >> (24 - 8 * i));
                        packet[15] = 1;
                        Buffer.BlockCopy(nal, 0, packet, 16, nal.Length);
                        if (udp != null)
                            udp.Send(packet.Skip(4).ToArray(), packet.Length - 4, client);
                        else
                            lock (stream) stream.Write(packet, 0, packet.Length);
                    }
                    Thread.Sleep(40);
                }
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            stopped = true;
            http.Stop();
            rtsp.Stop();
        }
    }
}
