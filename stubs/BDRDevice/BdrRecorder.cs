// Stand-in for a BDR network video recorder (model bdr16v) as 014 Peldatro.BDRSeries.Device talks to it,
// on 127.0.0.1: HTTP with a Digest challenge, flat JSON replies ("Code":"success") and /sysconfig.xml;
// RTSP CH{NN}M / CH{NN}D sending H.264 key frames interleaved on the RTSP connection (25 a second).
// Run: mono BDRDevice.exe [httpPort [rtspPort [login [password]]]]  (defaults 8080 8554 Admin 123456).
using System;
using System.Collections.Generic;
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
            DeviceServer.ListenHttp(http, ServeHttp);
            DeviceServer.Listen(rtsp, client => DeviceServer.ServeRtsp(client.GetStream(), "1207", url => DeviceServer.H264Sdp("BDR"), DeviceServer.SendH264,
                head => { lock (Requests) Requests.Add(head); }));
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
            string ha1 = DeviceServer.Md5(login + ":" + Realm + ":" + password);
            string ha2 = DeviceServer.Md5(method + ":" + p["uri"]);
            return p["username"] == login && p.ContainsKey("nc")
                && p["response"] == DeviceServer.Md5(ha1 + ":" + Nonce + ":" + p["nc"] + ":" + p["cnonce"] + ":auth:" + ha2);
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

        public void Dispose()
        {
            http.Stop();
            rtsp.Stop();
        }
    }
}
