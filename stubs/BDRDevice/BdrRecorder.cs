// Stand-in for a BDR network video recorder (model bdr16v) as 014 Peldatro.BDRSeries.Device talks to it,
// on 127.0.0.1: HTTP with a Digest challenge, flat JSON replies ("Code":"success") and /sysconfig.xml;
// RTSP CH{NN}M / CH{NN}D sending H.264 key frames interleaved on the RTSP connection (25 a second).
// Its archive is the record of when each channel streamed: /datasearch/getpblist lists it by time, a playback
// started on a key it handed out at a recorded time is sent on CH{NN}MPB (the same pictures as live).
// It answers the search of Peldatro.BDSeries.CameraFinder as the BD-series stand-in does, as a recorder ("Project=NVR").
// Run: mono BDRDevice.exe [httpPort [rtspPort [login [password [searchPort]]]]]  (defaults 8080 8554 Admin 123456 6666).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using StandIns;

namespace BDRDevice
{
    public class BdrRecorder : IDisposable
    {
        private const string Realm = "BDR";
        private const string Nonce = "5b2d1c7e";
        private const string Mac = "00:12:AB:34:CD:57";

        private readonly TcpListener http, rtsp;
        private readonly UdpClient search;
        private readonly string login, password;

        public string Model = "bdr16v";
        /// <summary>Port the search answers go to (the finder's receive port).</summary>
        public int ReplyPort = 6667;
        /// <summary>Request lines received over HTTP and RTSP, e.g. "GET /auth/login", "PLAY rtsp://...".</summary>
        public readonly List<string> Requests = new List<string>();
        /// <summary>Replies that replace the usual JSON of a path, e.g. "/information/sys_info_get" -> "{\"Code\":\"error\"}".</summary>
        public readonly Dictionary<string, string> Bodies = new Dictionary<string, string>();

        /// <summary>The archive: the spans (start, end) each channel streamed, by channel.</summary>
        private readonly Dictionary<int, List<DateTime[]>> record = new Dictionary<int, List<DateTime[]>>();
        /// <summary>The playback keys handed out, with the time each plays from (null until started).</summary>
        private readonly Dictionary<string, DateTime?> playbacks = new Dictionary<string, DateTime?>();

        public int HttpPort { get { return ((IPEndPoint)http.LocalEndpoint).Port; } }
        public int RtspPort { get { return ((IPEndPoint)rtsp.LocalEndpoint).Port; } }
        public int SearchPort { get { return ((IPEndPoint)search.Client.LocalEndPoint).Port; } }

        public BdrRecorder(string login, string password, int httpPort = 0, int rtspPort = 0, int searchPort = 0)
        {
            this.login = login;
            this.password = password;
            http = new TcpListener(IPAddress.Loopback, httpPort);
            rtsp = new TcpListener(IPAddress.Loopback, rtspPort);
            http.Start();
            rtsp.Start();
            DeviceServer.ListenHttp(http, ServeHttp);
            DeviceServer.Listen(rtsp, client =>
            {
                Match source = null;
                DeviceServer.ServeRtsp(client.GetStream(), "1207", url => DeviceServer.H264Sdp("BDR"), (send, channel) => Stream(source, send, channel),
                    head => { lock (Requests) Requests.Add(head); },
                    head =>
                    {
                        if (!head.StartsWith("DESCRIBE "))
                            return null;
                        source = Regex.Match(head, @"^\S+ \S*/CH(\d+)[MD](PB)?");
                        return IsPlayable(source) ? null : "RTSP/1.0 404 Not Found\r\nCSeq: {cseq}\r\n\r\n";
                    });
            });
            search = DeviceServer.SharedUdp(searchPort);
            DeviceServer.AnswerDatagrams(search, "search", search, from => new IPEndPoint(from.Address, ReplyPort),
                () => DeviceServer.SearchAnswer(Mac, HttpPort, Model, "NVR", Model));
        }

        public string[] Received()
        {
            lock (Requests)
                return Requests.ToArray();
        }

        private void ServeHttp(NetworkStream stream, string head)
        {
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
                var query = DeviceServer.Query(line[1]);
                if (!Bodies.TryGetValue(path, out body))
                    body = path == "/datasearch/getpblist" ? Archive(query) : Json(path, query);
                reply = Reply("200 OK", "application/json", body, "Set-Cookie: webversion=13.33c.854; path=/\r\n");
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
            string ha1 = DeviceServer.Md5(login + ":" + Realm + ":" + password);
            string ha2 = DeviceServer.Md5(method + ":" + p["uri"]);
            // Only a qop=auth answer (one that carries nc) is accepted, and nc is never compared
            // with earlier requests, so the same Authorization header keeps working for every
            // request to the same method and uri.
            return p["username"] == login && p.ContainsKey("nc")
                && p["response"] == DeviceServer.Md5(ha1 + ":" + Nonce + ":" + p["nc"] + ":" + p["cnonce"] + ":auth:" + ha2);
        }

        private string Json(string path, Dictionary<string, string> query)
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
                    values["MAC"] = Mac.Replace(":", "");
                    values["MODEL"] = Model;
                    break;
                case "/information/authority_get":
                    values["ACC-1"] = "2";
                    values["ACC-2"] = "30";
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
                case "/datasearch/playback_authority_register":
                    lock (record)
                    {
                        values["KEY"] = "PB" + (playbacks.Count + 1);
                        playbacks[values["KEY"]] = null;
                    }
                    break;
                case "/datasearch/playback_start":
                    DateTime clock;
                    lock (record)
                        if (playbacks.ContainsKey(query["KEY"]) && DateTime.TryParseExact(query["PBtime"], "yy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out clock)
                            && record.Keys.Any(ch => Recorded(ch, clock)))
                            playbacks[query["KEY"]] = clock;
                        else
                            values["Code"] = "error";
                    break;
                case "/datasearch/playback_stop":
                    lock (record)
                        if (playbacks.ContainsKey(query["KEY"]))
                            playbacks[query["KEY"]] = null;
                        else
                            values["Code"] = "error";
                    break;
            }
            return "{" + string.Join(",", values.Select(v => "\"" + v.Key + "\":\"" + v.Value + "\"")) + "}";
        }

        /// <summary>The spans of the channel recorded between startime and endtime, "yyyyMMddHHmmss;seconds" each, comma-separated.</summary>
        private string Archive(Dictionary<string, string> query)
        {
            DateTime from = DateTime.ParseExact(query["startime"], "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            DateTime to = DateTime.ParseExact(query["endtime"], "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            List<DateTime[]> spans;
            lock (record)
                if (!record.TryGetValue(int.Parse(query["Channel"]), out spans))
                    return "";
            lock (spans)
                return string.Join(",", spans.Where(s => s[0] < to && s[1] > from)
                    .Select(s => s[0].ToString("yyyyMMddHHmmss") + ";" + (int)Math.Ceiling((s[1] - s[0]).TotalSeconds)));
        }

        private bool Recorded(int channel, DateTime clock)
        {
            List<DateTime[]> spans;
            if (!record.TryGetValue(channel, out spans))
                return false;
            lock (spans)
                return spans.Any(s => s[0] <= clock && clock < s[1]);
        }

        /// <summary>A live stream (CH{NN}M/D) is always there; a playback (CH{NN}MPB) once one is started at a recorded time of the channel.</summary>
        private bool IsPlayable(Match source)
        {
            if (!source.Success || !source.Groups[2].Success)
                return true;
            lock (record)
                return playbacks.Values.Any(clock => clock.HasValue && Recorded(int.Parse(source.Groups[1].Value), clock.Value));
        }

        /// <summary>Sends the stream: live video is added to the channel's record while it is sent.</summary>
        private void Stream(Match source, Action<byte[]> send, int channel)
        {
            if (source == null || !source.Success || source.Groups[2].Success)
            {
                DeviceServer.SendH264(send, channel);
                return;
            }
            DateTime now = DateTime.Now;
            var span = new[] { now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond)), now };
            int number = int.Parse(source.Groups[1].Value);
            List<DateTime[]> spans;
            lock (record)
                if (!record.TryGetValue(number, out spans))
                    record[number] = spans = new List<DateTime[]>();
            lock (spans)
                spans.Add(span);
            DeviceServer.SendH264(packet => { send(packet); lock (spans) span[1] = DateTime.Now; }, channel);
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

        public void Dispose()
        {
            http.Stop();
            rtsp.Stop();
            search.Close();
        }
    }
}
