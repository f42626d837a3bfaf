// Stand-in for a BDR network video recorder (model bdr16v) as 014 Peldatro.BDRSeries.Device talks to it,
// on 127.0.0.1: HTTP with a Digest challenge, flat JSON replies ("Code":"success") and /sysconfig.xml;
// RTSP CH{NN}M / CH{NN}D sending H.264 key frames interleaved on the RTSP connection (25 a second).
// Run: mono BDRDevice.exe [httpPort [rtspPort [login [password]]]]  (defaults 8080 8554 Admin 123456).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace BDRDevice
{
    public class BdrRecorder : IDisposable
    {
        private const string Realm = "BDR";
        private const string Nonce = "5b2d1c7e";
        private const string Sps = "Z00AH5WoFAFuQA==";
        private const string Pps = "aO48gA==";

        private readonly TcpListener http, rtsp;
        private readonly string login, password;

        public string Model = "bdr16v";
        /// <summary>Request lines received over HTTP and RTSP, e.g. "GET /auth/login", "PLAY rtsp://...".</summary>
        public readonly List<string> Requests = new List<string>();
        /// <summary>Replies that replace the usual JSON of a path, e.g. "/information/sys_info_get" -> "{\"Code\":\"error\"}".</summary>
        public readonly Dictionary<string, string> Bodies = new Dictionary<string, string>();

        public int HttpPort { get { return ((IPEndPoint)http.LocalEndpoint).Port; } }
        public int RtspPort { get { return ((IPEndPoint)rtsp.LocalEndpoint).Port; } }

        public BdrRecorder(string login, string password, int httpPort = 0, int rtspPort = 0)
        {
            this.login = login;
            this.password = password;
            http = new TcpListener(IPAddress.Loopback, httpPort);
            rtsp = new TcpListener(IPAddress.Loopback, rtspPort);
            http.Start();
            rtsp.Start();
            Listen(http, ServeHttp);
            Listen(rtsp, ServeRtsp);
        }

        public string[] Received()
        {
            lock (Requests)
                return Requests.ToArray();
        }

        private void Listen(TcpListener listener, Action<TcpClient> serve)
        {
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => { try { using (client) serve(client); } catch (Exception) { } }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        private void ServeHttp(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            string head = ReadHead(stream);
            if (head == null)
                return;
            string[] line = head.Substring(0, head.IndexOf("\r\n")).Split(' ');
            lock (Requests)
                Requests.Add(line[0] + " " + line[1]);

            string reply;
            if (!IsAuthorized(head, line[0]))
                reply = Reply("401 Unauthorized", "text/html", "", "WWW-Authenticate: Digest realm=\"" + Realm + "\", nonce=\"" + Nonce + "\", qop=\"auth\"\r\n");
            else if (line[1] == "/sysconfig.xml")
                reply = Reply("200 OK", "text/xml", SysConfig(), "");
            else
            {
                string path = line[1].Split('?')[0], body;
                reply = Reply("200 OK", "application/json", Bodies.TryGetValue(path, out body) ? body : Json(path), "Set-Cookie: webversion=13.33c.854; path=/\r\n");
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            stream.Write(bytes, 0, bytes.Length);
        }

        private bool IsAuthorized(string head, string method)
        {
            Match auth = Regex.Match(head, @"Authorization: Digest (.*)\r\n");
            if (!auth.Success)
                return false;
            var p = Regex.Matches(auth.Groups[1].Value, "(\\w+)=(\"([^\"]*)\"|[^,]*)").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => m.Groups[3].Success ? m.Groups[3].Value : m.Groups[2].Value);
            string ha1 = Md5(login + ":" + Realm + ":" + password);
            string ha2 = Md5(method + ":" + p["uri"]);
            return p["username"] == login && p.ContainsKey("nc")
                && p["response"] == Md5(ha1 + ":" + Nonce + ":" + p["nc"] + ":" + p["cnonce"] + ":auth:" + ha2);
        }

        private string Json(string path)
        {
            var values = new Dictionary<string, string> { { "Code", "success" } };
            switch (path)
            {
                case "/auth/login":
                    values["VERSION"] = "2.1.4";
                    values["MODEL"] = Model;
                    values["CH"] = "4";
                    break;
                case "/information/sys_info_get":
                    values["SW"] = "3.0.12";
                    values["MAC"] = "0012AB34CD56";
                    values["MODEL"] = Model;
                    break;
                case "/information/authority_get":
                    values["ACC-1"] = "2";
                    values["ACC-2"] = "15";
                    break;
                case "/network/network_info_get":
                    values["NETMASK"] = "255.255.255.0";
                    values["GATWAY"] = "127.0.0.1";
                    values["PDNS"] = "127.0.0.1";
                    values["SDNS"] = "";
                    break;
                case "/network/dhcpchk":
                    values["DHCP"] = "disable";
                    break;
            }
            return "{" + string.Join(",", values.Select(v => "\"" + v.Key + "\":\"" + v.Value + "\"")) + "}";
        }

        private string SysConfig()
        {
            var xml = new StringBuilder("<?xml version=\"1.0\"?><config><remote><http>" + HttpPort + "</http><rtspport>" + RtspPort
                + "</rtspport><useddns>false</useddns><ddnsport>0</ddnsport></remote><rtsp>");
            for (int ch = 1; ch <= 4; ch++)
                xml.Append("<ch" + ch + " ch=\"" + ch + "\"><stream type=\"0\"><connect>1</connect><name>Camera " + ch + "</name><host>127.0.0.1</host></stream>"
                    + "<stream type=\"1\"><connect>0</connect></stream></ch" + ch + ">");
            xml.Append("</rtsp><recSched ch=\"1\"><week day=\"1\"><hr>0 1 1 0</hr></week></recSched></config>");
            return xml.ToString();
        }

        private static string Reply(string status, string type, string body, string headers)
        {
            return "HTTP/1.1 " + status + "\r\nContent-Type: " + type + "\r\n" + headers + "Content-Length: " + Encoding.UTF8.GetByteCount(body)
                + "\r\nConnection: close\r\n\r\n" + body;
        }

        private void ServeRtsp(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            int channel = 0;
            string head;
            while ((head = ReadHead(stream)) != null)
            {
                string first = head.Substring(0, head.IndexOf("\r\n"));
                string method = first.Split(' ')[0];
                lock (Requests)
                    Requests.Add(first.Substring(0, first.LastIndexOf(' ')));
                string reply = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(head, @"CSeq: *(\d+)").Groups[1].Value + "\r\n";
                if (method == "OPTIONS")
                    reply += "Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN, GET_PARAMETER\r\n\r\n";
                else if (method == "DESCRIBE")
                {
                    string url = first.Split(' ')[1];
                    string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=BDR\r\nt=0 0\r\na=control:*\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n"
                        + "a=fmtp:96 packetization-mode=1;sprop-parameter-sets=" + Sps + "," + Pps + "\r\na=control:trackID=1\r\n";
                    reply += "Content-Base: " + url + "/\r\nContent-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                }
                else if (method == "SETUP")
                {
                    Match interleaved = Regex.Match(head, @"interleaved=(\d+)");
                    channel = interleaved.Success ? int.Parse(interleaved.Groups[1].Value) : 0;
                    reply += "Transport: RTP/AVP/TCP;unicast;interleaved=" + channel + "-" + (channel + 1) + "\r\nSession: 1207;timeout=60\r\n\r\n";
                }
                else
                    reply += "Session: 1207\r\n\r\n";
                Write(stream, Encoding.ASCII.GetBytes(reply));
                if (method == "PLAY")
                    new Thread(() => SendVideo(stream, channel)) { IsBackground = true }.Start();
                else if (method == "TEARDOWN")
                    return;
            }
        }

        private void SendVideo(NetworkStream stream, int channel)
        {
            byte[] idr = { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF };
            try
            {
                for (int n = 1; ; n++)
                {
                    uint timestamp = (uint)(n * 3600);
                    Write(stream, Rtp(channel, 3 * n, timestamp, false, Convert.FromBase64String(Sps)));
                    Write(stream, Rtp(channel, 3 * n + 1, timestamp, false, Convert.FromBase64String(Pps)));
                    Write(stream, Rtp(channel, 3 * n + 2, timestamp, true, idr));
                    Thread.Sleep(40);
                }
            }
            catch (Exception) { }
        }

        private static void Write(NetworkStream stream, byte[] bytes)
        {
            lock (stream)
                stream.Write(bytes, 0, bytes.Length);
        }

        private static byte[] Rtp(int channel, int sequence, uint timestamp, bool marker, byte[] payload)
        {
            byte[] packet = new byte[16 + payload.Length];
            packet[0] = 0x24;
            packet[1] = (byte)channel;
            packet[2] = (byte)((12 + payload.Length) >> 8);
            packet[3] = (byte)(12 + payload.Length);
            packet[4] = 0x80;
            packet[5] = (byte)((marker ? 0x80 : 0) | 96);
            packet[6] = (byte)(sequence >> 8);
            packet[7] = (byte)sequence;
            packet[8] = (byte)(timestamp >> 24);
            packet[9] = (byte)(timestamp >> 16);
            packet[10] = (byte)(timestamp >> 8);
            packet[11] = (byte)timestamp;
            packet[15] = 1;
            Buffer.BlockCopy(payload, 0, packet, 16, payload.Length);
            return packet;
        }

        /// <summary>
        /// A request head up to the blank line; interleaved '$' packets (RTCP) from the client are skipped.
        /// </summary>
        private static string ReadHead(Stream stream)
        {
            var text = new StringBuilder();
            while (!text.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return null;
                if (b == '$' && text.Length == 0)
                {
                    stream.ReadByte();
                    int length = (stream.ReadByte() << 8) | stream.ReadByte();
                    for (int i = 0; i < length; i++)
                        stream.ReadByte();
                    continue;
                }
                text.Append((char)b);
            }
            return text.ToString();
        }

        private static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        public void Dispose()
        {
            http.Stop();
            rtsp.Stop();
        }
    }
}
