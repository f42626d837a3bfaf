// Stand-in for a BS-series camera (the device 017 Peldatro.BSSeries drives), listening on 127.0.0.1:
// the `<name>_cgi?action=get|set&user=&pwd=` pages (key=value lines, "OK" on set), the RTSP stream
// av{channel}_{profile} (H.264 over UDP or TCP interleaved), and, when run as a program, the answer
// to the "SearchServer" multicast query (224.188.188.188:39048) as a JBNV_SERVER_MSG_DATA reply.
// Run: mono BSSeriesDevice.exe [httpPort=8080] [rtspPort=554] [login=admin] [password=admin]
// (the driver takes live video from port 554, so a client run needs that port, hence root)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace BSSeriesDevice
{
    public sealed class Device : IDisposable
    {
        public const string Sps = "Z00AH5WoFAFuQA==", Pps = "aO48gA==";
        public readonly string Login, Password;
        /// <summary>Page name -> its key=value lines (keys as the device writes them); a set merges its query into the page.</summary>
        public readonly Dictionary<string, Dictionary<string, string>> Pages = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Every HTTP and RTSP request line received.</summary>
        public readonly List<string> Requests = new List<string>();
        private readonly TcpListener http, rtsp;
        private volatile bool stopped;

        public Device(string login = "admin", string password = "admin", int httpPort = 0, int rtspPort = 0)
        {
            Login = login;
            Password = password;
            http = new TcpListener(IPAddress.Loopback, httpPort);
            rtsp = new TcpListener(IPAddress.Loopback, rtspPort);
            Page("pwdgrp_cgi", login + ":" + password + ":0", "");
            Page("systeminfo_cgi", "softwareversion", "V2.3.1 build 120510", "hostname", "BS-1114", "channelnum", "1", "devicemodel", "BS1114");
            Page("network_cgi", "IPAddress", "127.0.0.1", "Subnetmask", "255.0.0.0", "DefaultRouter", "127.0.0.1", "DNSServer1", "127.0.0.1",
                "DNSServer2", "127.0.0.1", "WebPort", "80", "DataPort", "5000", "BootProto", "none", "MACAddress", "00:1A:2B:3C:4D:5E", "HostName", "BS-1114");
            Page("ddns_cgi", "DDNSSwitch", "close", "Domain", "", "DdnsName", "", "DdnsPass", "", "Provider", "", "ServerPort", "0");
            Page("videoformat_cgi", "VideoFormat", "pal");
            Page("audio_cgi", "AudioSwitch", "open", "AudioType", "G.711A", "AudioBitrate", "64", "AudioInput", "Mic");
            Page("videocoding_cgi", "EncType1", "H.264", "Resolution1", "704*576", "FrameRate1", "25", "BitflowType1", "CBR", "KeyInterval1", "50",
                "NormalBitrate1", "2048", "ImageQuality1", "Best", "EncType2", "H.264", "Resolution2", "352*288", "FrameRate2", "15",
                "BitflowType2", "VBR", "KeyInterval2", "50", "NormalBitrate2", "512", "ImageQuality2", "Good");
            Page("videoparameter_cgi", "Lightness", "128", "Contrast", "128", "Saturation", "128", "Sharpness", "7", "Hue", "128");
            Page("alarmstate_cgi", "No Alarm", "");
            http.Start();
            rtsp.Start();
            Loop(http, ServeHttp);
            Loop(rtsp, ServeRtsp);
        }

        public int HttpPort { get { return ((IPEndPoint)http.LocalEndpoint).Port; } }
        public int RtspPort { get { return ((IPEndPoint)rtsp.LocalEndpoint).Port; } }

        private void Page(string name, params string[] pairs)
        {
            var page = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                page[pairs[i]] = pairs[i + 1];
            Pages[name] = page;
        }

        private void Log(string line)
        {
            lock (Requests)
                Requests.Add(line);
        }

        public string[] Received()
        {
            lock (Requests)
                return Requests.ToArray();
        }

        private void Loop(TcpListener listener, Action<TcpClient> serve)
        {
            new Thread(() =>
            {
                try
                {
                    while (!stopped)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => { using (client) try { serve(client); } catch (Exception) { } }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        private static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return null;
                if (b == '$' && head.Length == 0)
                {
                    // an interleaved RTCP report from the client: skip it
                    int channel = stream.ReadByte(), length = (stream.ReadByte() << 8) | stream.ReadByte();
                    for (int i = 0; i < length; i++) stream.ReadByte();
                    continue;
                }
                head.Append((char)b);
            }
            return head.ToString();
        }

        private void ServeHttp(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            string head = ReadHead(stream);
            if (head == null)
                return;
            string target = head.Split(' ')[1];
            Log(head.Substring(0, head.IndexOf('\r')));
            var query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int q = target.IndexOf('?');
            foreach (string pair in (q < 0 ? "" : target.Substring(q + 1)).Split('&').Where(p => p.Contains("=")))
                query[Uri.UnescapeDataString(pair.Substring(0, pair.IndexOf('=')))] = Uri.UnescapeDataString(pair.Substring(pair.IndexOf('=') + 1));
            string name = (q < 0 ? target : target.Substring(0, q)).Replace("/cgi-bin/", "");
            string basic = "Authorization: Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(Login + ":" + Password));
            string user, pwd;
            bool authorized = head.Contains(basic) || (query.TryGetValue("user", out user) && user == Login && query.TryGetValue("pwd", out pwd) && pwd == Password);
            string status = "200 OK", body;
            Dictionary<string, string> page;
            if (!authorized)
            {
                status = "401 Unauthorized";
                body = "Authentication Error: Access denied, authentication error\r\n";
            }
            else if (!Pages.TryGetValue(name, out page))
                body = "Request failed\r\n";
            else
                lock (page)
                {
                    string action;
                    if (query.TryGetValue("action", out action) && action == "set")
                    {
                        foreach (var pair in query.Where(p => !new[] { "action", "user", "pwd", "channel" }.Contains(p.Key.ToLower())))
                            page[pair.Key] = pair.Value;
                        body = "OK\r\n";
                    }
                    else
                        body = string.Concat(page.Select(p => p.Value == "" && !p.Key.Contains("=") ? p.Key + "\r\n" : p.Key + "=" + p.Value + "\r\n"));
                }
            byte[] answer = Encoding.Default.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/plain\r\nContent-Length: " + Encoding.Default.GetByteCount(body)
                + "\r\nConnection: close\r\n\r\n" + body);
            stream.Write(answer, 0, answer.Length);
        }

        private void ServeRtsp(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            UdpClient udp = null;
            IPEndPoint udpTarget = null;
            Thread sender = null;
            string head;
            try
            {
                while ((head = ReadHead(stream)) != null)
                {
                    string firstLine = head.Substring(0, head.IndexOf('\r'));
                    Log(firstLine);
                    string method = firstLine.Split(' ')[0];
                    string url = firstLine.Split(' ')[1];
                    string reply = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(head, @"CSeq:\s*(\d+)", RegexOptions.IgnoreCase).Groups[1].Value + "\r\n";
                    if (method == "OPTIONS")
                        reply += "Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN, GET_PARAMETER\r\n\r\n";
                    else if (method == "DESCRIBE")
                    {
                        string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=" + url.Substring(url.LastIndexOf('/') + 1) + "\r\nt=0 0\r\na=control:*\r\n"
                            + "m=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\na=framerate:10\r\n"
                            + "a=fmtp:96 packetization-mode=1;sprop-parameter-sets=" + Sps + "," + Pps + "\r\na=control:trackID=1\r\n";
                        reply += "Content-Base: " + url.TrimEnd('/') + "/\r\nContent-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                    }
                    else if (method == "SETUP")
                    {
                        Match ports = Regex.Match(head, @"client_port=(\d+)");
                        if (ports.Success)
                        {
                            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                            udpTarget = new IPEndPoint(IPAddress.Loopback, int.Parse(ports.Groups[1].Value));
                            int own = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
                            reply += "Transport: RTP/AVP;unicast;client_port=" + ports.Groups[1].Value + ";server_port=" + own + "-" + own + "\r\n";
                        }
                        else
                            reply += "Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n";
                        reply += "Session: 2017;timeout=60\r\n\r\n";
                    }
                    else
                        reply += "Session: 2017\r\n\r\n";
                    byte[] bytes = Encoding.ASCII.GetBytes(reply);
                    lock (stream)
                        stream.Write(bytes, 0, bytes.Length);
                    if (method == "PLAY" && sender == null)
                    {
                        UdpClient u = udp;
                        IPEndPoint target = udpTarget;
                        sender = new Thread(() => Stream(stream, u, target)) { IsBackground = true };
                        sender.Start();
                    }
                    if (method == "TEARDOWN")
                        break;
                }
            }
            finally
            {
                client.Close();
                if (udp != null)
                    udp.Close();
            }
        }

        /// <summary>H.264 at 10 fps, one NAL a packet: an IDR frame, then nine P frames, and again.</summary>
        private void Stream(NetworkStream stream, UdpClient udp, IPEndPoint target)
        {
            try
            {
                for (int n = 0; !stopped; n++)
                {
                    byte[] packet = new byte[12 + 16];
                    packet[0] = 0x80;
                    packet[1] = 0x80 | 96;
                    packet[2] = (byte)(n >> 8);
                    packet[3] = (byte)n;
                    uint timestamp = (uint)n * 9000;
                    packet[4] = (byte)(timestamp >> 24);
                    packet[5] = (byte)(timestamp >> 16);
                    packet[6] = (byte)(timestamp >> 8);
                    packet[7] = (byte)timestamp;
                    packet[11] = 0x17;
                    packet[12] = (byte)(n % 10 == 0 ? 0x65 : 0x41);
                    packet[13] = 0x88;
                    packet[14] = (byte)n;
                    if (udp != null)
                        udp.Send(packet, packet.Length, target);
                    else
                        lock (stream)
                        {
                            stream.Write(new byte[] { (byte)'$', 0, (byte)(packet.Length >> 8), (byte)packet.Length }, 0, 4);
                            stream.Write(packet, 0, packet.Length);
                        }
                    Thread.Sleep(100);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The device's answer to the search query: JBNV_SERVER_MSG_DATA, little-endian, 220 bytes
        /// (web port @26, channels @28, name @30, device type @64, MAC @80, mask/gateway/DNS @96/100/104).
        /// </summary>
        public static byte[] SearchReply(int webPort, int channels, string name, int deviceType, byte[] mac, IPAddress mask, IPAddress gateway, IPAddress dns)
        {
            byte[] reply = new byte[220];
            BitConverter.GetBytes(220).CopyTo(reply, 0);
            BitConverter.GetBytes((short)webPort).CopyTo(reply, 26);
            BitConverter.GetBytes((short)channels).CopyTo(reply, 28);
            Encoding.Default.GetBytes(name).CopyTo(reply, 30);
            BitConverter.GetBytes(deviceType).CopyTo(reply, 64);
            mac.CopyTo(reply, 80);
            mask.GetAddressBytes().CopyTo(reply, 96);
            gateway.GetAddressBytes().CopyTo(reply, 100);
            dns.GetAddressBytes().CopyTo(reply, 104);
            return reply;
        }

        /// <summary>Answers each "SearchServer" datagram sent to the search group with SearchReply, until disposed.</summary>
        public void AnswerSearch()
        {
            var group = IPAddress.Parse("224.188.188.188");
            var socket = new UdpClient();
            socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Client.Bind(new IPEndPoint(IPAddress.Any, 39048));
            socket.JoinMulticastGroup(group);
            // answered from 127.0.0.1, so the finder takes the device for one at 127.0.0.1
            var answer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            byte[] reply = SearchReply(HttpPort, 1, "BS-1114", 1114, new byte[] { 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E },
                IPAddress.Parse("255.0.0.0"), IPAddress.Loopback, IPAddress.Loopback);
            new Thread(() =>
            {
                try
                {
                    while (!stopped)
                    {
                        IPEndPoint from = null;
                        if (Encoding.Default.GetString(socket.Receive(ref from)) == "SearchServer")
                            answer.Send(reply, reply.Length, from);
                    }
                }
                catch (Exception) { }
                socket.Close();
                answer.Close();
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            stopped = true;
            http.Stop();
            rtsp.Stop();
        }

        public static void Main(string[] args)
        {
            Func<int, string, string> arg = (i, def) => args.Length > i ? args[i] : def;
            var device = new Device(arg(2, "admin"), arg(3, "admin"), int.Parse(arg(0, "8080")), int.Parse(arg(1, "554")));
            device.AnswerSearch();
            Console.WriteLine("BS-series stand-in: HTTP 127.0.0.1:{0}, RTSP 127.0.0.1:{1}; Ctrl+C stops it.", device.HttpPort, device.RtspPort);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
