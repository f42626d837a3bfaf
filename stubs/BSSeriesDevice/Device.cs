// Stand-in for a BS-series camera (the device 017 Peldatro.BSSeries drives), listening on 127.0.0.1:
// the `<name>_cgi?action=get|set&user=&pwd=` pages (key=value lines, "OK" on set; another action, as ptz_cgi's
// moves and domecontrol_cgi's presets have, is kept in the page with its values; ptzsetting_cgi is one
// "[PTZ Setting] HSpeed=.. VSpeed=.." line; systeminfo_cgi's hostname is network_cgi's HostName), restart_cgi,
// hardfactorydefault_cgi (the pages as they were made) and upgrade_cgi (the POSTed image kept in Firmware), the RTSP stream
// av{channel}_{profile} (H.264 over UDP or TCP interleaved), and, when run as a program, the answer
// to the "SearchServer" multicast query (224.188.188.188:39048) as a JBNV_SERVER_MSG_DATA reply.
// Run: mono BSSeriesDevice.exe [httpPort=8080] [rtspPort=554] [login=admin] [password=admin]
// (the driver takes live video from port 554, so a client run needs that port, hence root)
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using StandIns;

namespace BSSeriesDevice
{
    public sealed class Device : IDisposable
    {
        public readonly string Login, Password;
        /// <summary>Page name -> its key=value lines (keys as the device writes them); a set merges its query into the page.</summary>
        public readonly Dictionary<string, Dictionary<string, string>> Pages = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Every HTTP and RTSP request line received.</summary>
        public readonly List<string> Requests = new List<string>();
        private readonly TcpListener http, rtsp;
        private readonly Dictionary<string, Dictionary<string, string>> defaults;
        private UdpClient search, answerer;

        /// <summary>The firmware image last uploaded.</summary>
        public byte[] Firmware { get; private set; }

        public Device(string login = "admin", string password = "admin", int httpPort = 0, int rtspPort = 0)
        {
            Login = login;
            Password = password;
            http = new TcpListener(IPAddress.Loopback, httpPort);
            rtsp = new TcpListener(IPAddress.Loopback, rtspPort);
            Page("pwdgrp_cgi", login + ":" + password + ":0", "", "user1:user1:1", "", "user2:user2:1", "", "user3:user3:2", "", "user4:user4:2", "");
            Page("systeminfo_cgi", "softwareversion", "V2.3.1 build 120510", "channelnum", "1", "devicemodel", "BS1114");
            Page("network_cgi", "IPAddress", "127.0.0.1", "Subnetmask", "255.0.0.0", "DefaultRouter", "127.0.0.1", "DNSServer1", "127.0.0.1",
                "DNSServer2", "127.0.0.1", "WebPort", "80", "DataPort", "5000", "BootProto", "none", "MACAddress", "00:1A:2B:3C:4D:5E", "HostName", "BS-1114");
            Page("ddns_cgi", "DDNSSwitch", "close", "Domain", "", "DdnsName", "", "DdnsPass", "", "Provider", "", "ServerPort", "0");
            Page("videoformat_cgi", "VideoFormat", "pal");
            Page("audio_cgi", "AudioSwitch", "open", "AudioType", "G.711A", "AudioBitrate", "64", "AudioInput", "Mic");
            Page("videocoding_cgi", "EncType1", "H.264", "Resolution1", "704*576", "FrameRate1", "25", "BitflowType1", "CBR", "KeyInterval1", "50",
                "NormalBitrate1", "2048", "ImageQuality1", "Best", "EncType2", "H.264", "Resolution2", "352*288", "FrameRate2", "15",
                "BitflowType2", "VBR", "KeyInterval2", "50", "NormalBitrate2", "512", "ImageQuality2", "Good");
            Page("videoparameter_cgi", "Lightness", "128", "Contrast", "128", "Saturation", "128", "Sharpness", "7", "Hue", "128");
            Page("motion_cgi", new[] { "MotionSwitch", "open", "Sensitivity", "50" }.Concat(Enumerable.Range(1, 4).SelectMany(i => new[] {
                "DetectArea" + i + "_x", i == 1 ? "64" : "0", "DetectArea" + i + "_y", i == 1 ? "48" : "0", "DetectArea" + i + "_w", i == 1 ? "256" : "0",
                "DetectArea" + i + "_h", i == 1 ? "192" : "0" })).Concat(new[] { "Time1Switch", "open", "Time1_BgnHour", "0", "Time1_BgnMinute", "0",
                "Time1_EndHour", "23", "Time1_EndMinute", "59" }).ToArray());
            Page("alarmstate_cgi", "No Alarm", "");
            Page("alarmoutstate_cgi", "state", "on");
            Page("date_cgi", "year", "2012", "month", "5", "day", "10", "hour", "12", "minute", "0", "second", "0");
            Page("ptzsetting_cgi", "HSpeed", "32", "VSpeed", "32");
            Page("com_cgi", "address1", "1", "baudrate1", "9600", "databits1", "8", "stopbits1", "1", "checktype1", "None", "flowctrl1", "Xon/Xoff");
            Page("ptz_cgi");
            Page("domecontrol_cgi");
            defaults = Pages.ToDictionary(p => p.Key, p => new Dictionary<string, string>(p.Value, StringComparer.OrdinalIgnoreCase));
            http.Start();
            rtsp.Start();
            DeviceServer.ListenHttp(http, ServeHttp);
            DeviceServer.Listen(rtsp, client => DeviceServer.ServeRtsp(client.GetStream(), "2017", url => DeviceServer.H264Sdp(url.Substring(url.LastIndexOf('/') + 1)),
                DeviceServer.SendH264, head => Log(head.Substring(0, head.IndexOf('\r')))));
        }

        public int HttpPort { get { return ((IPEndPoint)http.LocalEndpoint).Port; } }
        public int RtspPort { get { return ((IPEndPoint)rtsp.LocalEndpoint).Port; } }

        /// <summary>Makes the page of that name, its key=value lines from the pairs (a key with an empty value is a line of its own).</summary>
        public void Page(string name, params string[] pairs)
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

        private void ServeHttp(NetworkStream stream, string head)
        {
            string target = head.Split(' ')[1];
            Log(head.Substring(0, head.IndexOf('\r')));
            var query = DeviceServer.Query(target);
            int q = target.IndexOf('?');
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
            else if (name == "restart_cgi")
                body = "OK\r\n";
            else if (name == "hardfactorydefault_cgi")
            {
                foreach (var p in defaults)
                    Pages[p.Key] = new Dictionary<string, string>(p.Value, StringComparer.OrdinalIgnoreCase);
                body = "OK\r\n";
            }
            else if (name == "upgrade_cgi")
            {
                var length = System.Text.RegularExpressions.Regex.Match(head, @"Content-Length:\s*(\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                byte[] image = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
                for (int read = 0, n; read < image.Length && (n = stream.Read(image, read, image.Length - read)) > 0; read += n) { }
                Firmware = image;
                body = "OK\r\n";
            }
            else if (!Pages.TryGetValue(name, out page))
                body = "Request failed\r\n";
            else
                lock (page)
                {
                    string action;
                    if (query.TryGetValue("action", out action) && action != "get")
                    {
                        foreach (var pair in query.Where(p => !new[] { "user", "pwd", "channel" }.Contains(p.Key.ToLower()) && !(action == "set" && p.Key == "action")))
                            page[pair.Key] = pair.Value;
                        body = "OK\r\n";
                    }
                    else if (name == "ptzsetting_cgi")
                        body = "[PTZ Setting] " + string.Join(" ", page.Select(p => p.Key + "=" + p.Value)) + "\r\n";
                    else
                        body = string.Concat(page.Select(p => p.Value == "" && !p.Key.Contains("=") ? p.Key + "\r\n" : p.Key + "=" + p.Value + "\r\n"))
                            + (name == "systeminfo_cgi" && Pages.ContainsKey("network_cgi") ? "hostname=" + Pages["network_cgi"]["HostName"] + "\r\n" : "");
                }
            byte[] answer = Encoding.Default.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/plain\r\nContent-Length: " + Encoding.Default.GetByteCount(body)
                + "\r\nConnection: close\r\n\r\n" + body);
            stream.Write(answer, 0, answer.Length);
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

        /// <summary>
        /// Answers each "SearchServer" datagram sent to the search group with SearchReply, until disposed. The group is
        /// joined on the interface of the default route, where the finder's query from this machine's address comes.
        /// </summary>
        public void AnswerSearch()
        {
            search = new UdpClient();
            search.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            search.Client.Bind(new IPEndPoint(IPAddress.Any, 39048));
            search.JoinMulticastGroup(IPAddress.Parse("224.188.188.188"));
            // answered from 127.0.0.1, so the finder takes the device for one at 127.0.0.1
            answerer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            DeviceServer.AnswerDatagrams(search, "SearchServer", answerer, from => from, () => SearchReply(HttpPort, 1, Pages["network_cgi"]["HostName"], 1114,
                new byte[] { 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E }, IPAddress.Parse("255.0.0.0"), IPAddress.Loopback, IPAddress.Loopback));
        }

        public void Dispose()
        {
            http.Stop();
            rtsp.Stop();
            if (search != null)
            {
                search.Close();
                answerer.Close();
            }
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
