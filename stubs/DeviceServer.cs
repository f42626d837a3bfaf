// Shared by the stand-in devices of stubs/ and by the tests, linked into each: the server side of a device on
// this machine. The accept loop, the datagram answer loop, the request head reader, a request target's query, an
// RTSP session (H.264 over TCP interleaved or UDP), the interleaved RTP packet and MD5 in hex.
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

namespace StandIns
{
    internal static class DeviceServer
    {
        /// <summary>
        /// The SPS and PPS of the H.264 stream the stand-ins send, in base64 as sprop-parameter-sets has them, and its one
        /// picture's IDR slice: colour bars, 1280x720, made once with FFmpeg's libx264.
        /// </summary>
        public const string Sps = "Z01AH9wFAFuwEQAAAwABAAADAAIPGDOA", Pps = "aO4ESyA=", Picture = ""
            + "ZYiEBL/+9q78yxrCyVLh1Ze7NR8uhJcvxOSxSFzXDxY8z9PN94IAFqHLhtuIfINpoR7Ss1NUJ+lvBR00AEcZziharyMYRa5lcgmDqQsP/qr3UDP3"
            + "GVTRz2LpfqUlbcj8UAhlqWe1f4OSjlEfcbYgmBZIA5HlxZrw7ZEdWYA9WrmxSNuZY7WoDv8cwgzOLY25w98rY4OaK5lb81vUShytoYiCZD/GKq+9"
            + "VqrBBc5Qts0XGesB38B7egtpTVXyn0KcagRbRsdu1RfiNI5EI05PjzhvBrX+emQG0v+sGhwbf04N/isCouVTVsFR6lknHUSG3j59w0XrsZjgx+Ut"
            + "pm8SJcXzMqMaFni5y9ms5ezu8mzl7NZy9nXjbNjWblxrQGd2cvZrOXs5w85cazcuNZ+kWzl7NZy9nGNrOXs1nL2cY2s5ezWcvZxrazl7NZy9mEt7"
            + "OXs1nL2YS6cuNZuXGsxqJy41m5cazGo3LjWblxrMamcuNZuXGsxrty41m5cazGunLjWblxrMa5s5ezWcvZhOezl7NZy9mE82bGs3LjWY13Zy9ms5"
            + "e0OyWSvS5KU1S/nA2smves7g/DIqxHGtaa9856BALWUyyVt33LlwhhfqT+OrA9c21O4+BNng6xKs4vpM184DTiQfmKEvY9ThG9nMurHdBY9Q4Y37"
            + "hYU/xtlvhCgmcAMlc8uvSaa9Nhu7jkdlEWYkQhYlY+1vL9yH4lWWwaaGGxIE/6X5Rjvrq1XFf09qnBIkscFuaK5Nt9kzh5wfXWAVL/CEt5h/COpg"
            + "tDazMC2OIHuqhb1NfZOB/RAQcAzlNMrz3PdBRspwOiBgM7P/QFzEMH6Go/R6jkuxqHawit8r0a8aqB70li9fERVHkNwz+X5AAFklcSEnjPB+WwBE"
            + "d1v4WoBeVc4XYsPTly3VGlUnG388oNZ0BgZQWuTXgVq3ISJ+9OaRguhd/SGdl/0kCUs6OZbntx8KiAgh8QewCcxvaAQARfPBpj/8husQilVc3NVm"
            + "M2otV7DqtUMzyx5Q2W/3JrN5Auhbx4NzCT6DWd0n4f7J0YFl1JZMU5fAH+7/TdlW9ICmptRi43DxxqfAzpyRc3ASSUaGRrxBCkf05Eq8u27eFvU1"
            + "m1extdzpxg68sy+zkRYo8glKPx/UvuRd2UYswT1g4ea1l+xTziyi/qceUyMMX6rYXV+TUgxkfoZ3N17RWKg7xPTk6QQjhyjY1b9EhFp0mLFOiXEt"
            + "NMmxDcwpMJ5AKSNcBnsMvVdV97l7mmgb8qqEFlr00g5oyvx6/nR/1e7imNDLdkao1haAmpQfZvqtAHRuTtDf2Etm7tBleA4L2iwhHePiWgEacZFO"
            + "Rd17OBEX8vsTBbTqQmNGKNxiM+noFLqEusHzqp5yvyjkLgLRKQ3V0+eZC+knGCXeNTpoUKT7xmyAsIWp7cY0rewulCFw5kuGwE0LD0qO+8E/GZYJ"
            + "Jss+9vsizaL2WwfIn0O2Eqy1XihWuFQiif7QBQA/VtKkXWGrDV8ddD/2ic05LaND2j7hMun9xhffW4rPu8UvEiOVvyx8rNy3tV785zMY91BJHBJI"
            + "LtEP/s1WPVxqhSEFqPUv+fSBQOUGwiLkxSVzALeAAAADAAE2AAOUAAtgADTAAO4ABPwAHUAAsQAEbABDwQ==";

        /// <summary>
        /// Serves each client of the started listener on a thread of its own, closing the connection after serve,
        /// until the listener is stopped.
        /// </summary>
        public static void Listen(TcpListener listener, Action<TcpClient> serve)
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

        /// <summary>Serves one HTTP request a connection of the started listener: serve gets the stream and the request head.</summary>
        public static void ListenHttp(TcpListener listener, Action<NetworkStream, string> serve)
        {
            Listen(listener, client =>
            {
                NetworkStream stream = client.GetStream();
                string head = ReadHead(stream);
                if (head != null)
                    serve(stream, head);
            });
        }

        /// <summary>A UDP socket on port of every address that other stand-ins may take too (a broadcast reaches each).</summary>
        public static UdpClient SharedUdp(int port)
        {
            var socket = new UdpClient();
            socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Client.Bind(new IPEndPoint(IPAddress.Any, port));
            return socket;
        }

        /// <summary>The answer of a BD-series device to the search: project IPCAM for a camera, NVR for a recorder.</summary>
        public static byte[] SearchAnswer(string mac, int httpPort, string model, string project, string name)
        {
            return Encoding.ASCII.GetBytes("MACAddress=" + mac + "\r\nIPAddress=127.0.0.1\r\nPort=" + httpPort
                + "\r\nNetmask=255.0.0.0\r\nGateway=127.0.0.1\r\nDNSAddress=127.0.0.1\r\nModelName=" + model
                + "\r\nProject=" + project + "\r\nUniqueDeviceName=" + name + "\r\n");
        }

        /// <summary>
        /// Answers each datagram to the socket that reads request: what reply gives is sent from answerer to to(sender),
        /// on a thread of its own until the socket is closed.
        /// </summary>
        public static void AnswerDatagrams(UdpClient socket, string request, UdpClient answerer, Func<IPEndPoint, IPEndPoint> to, Func<byte[]> reply)
        {
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        IPEndPoint from = null;
                        if (Encoding.ASCII.GetString(socket.Receive(ref from)) == request)
                        {
                            byte[] bytes = reply();
                            answerer.Send(bytes, bytes.Length, to(from));
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// A request head up to the blank line, null at the end of the stream; interleaved '$' packets (RTCP) from
        /// the client before it are skipped.
        /// </summary>
        public static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return null;
                if (b == '$' && head.Length == 0)
                {
                    stream.ReadByte();
                    int length = (stream.ReadByte() << 8) | stream.ReadByte();
                    for (int i = 0; i < length; i++)
                        stream.ReadByte();
                    continue;
                }
                head.Append((char)b);
            }
            return head.ToString();
        }

        /// <summary>
        /// Answers the requests of one RTSP connection until TEARDOWN or its end: OPTIONS; DESCRIBE with the SDP that
        /// describe gives for the URL; SETUP of TCP interleaved on the channels asked, or of UDP to the client_port;
        /// PLAY, which runs play(send, channel) on a thread of its own, send taking interleaved packets; 200 to the
        /// others. log gets each request head; where reply gives a text for it, that is the answer ({cseq} in it
        /// becomes the request's CSeq).
        /// </summary>
        public static void ServeRtsp(NetworkStream stream, string session, Func<string, string> describe, Action<Action<byte[]>, int> play,
            Action<string> log, Func<string, string> reply = null)
        {
            UdpClient udp = null, rtcp = null;
            IPEndPoint target = null;
            int channel = 0;
            string head;
            try
            {
                while ((head = ReadHead(stream)) != null)
                {
                    log(head);
                    string[] first = head.Substring(0, head.IndexOf("\r\n")).Split(' ');
                    string cseq = Regex.Match(head, @"CSeq:\s*(\d+)", RegexOptions.IgnoreCase).Groups[1].Value;
                    string answer = reply == null ? null : reply(head);
                    if (answer == null)
                    {
                        answer = "RTSP/1.0 200 OK\r\nCSeq: {cseq}\r\n";
                        if (first[0] == "OPTIONS")
                            answer += "Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN, GET_PARAMETER\r\n\r\n";
                        else if (first[0] == "DESCRIBE")
                        {
                            string sdp = describe(first[1]);
                            answer += "Content-Base: " + first[1].TrimEnd('/') + "/\r\nContent-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                        }
                        else if (first[0] == "SETUP")
                        {
                            Match ports = Regex.Match(head, @"client_port=(\d+)(-\d+)?");
                            if (ports.Success)
                            {
                                udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                                rtcp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)); // takes the client's reports
                                target = new IPEndPoint(IPAddress.Loopback, int.Parse(ports.Groups[1].Value));
                                int own = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
                                answer += "Transport: RTP/AVP;unicast;client_port=" + ports.Value.Substring(12) + ";server_port=" + own + "-" + ((IPEndPoint)rtcp.Client.LocalEndPoint).Port + "\r\n";
                            }
                            else
                            {
                                Match interleaved = Regex.Match(head, @"interleaved=(\d+)");
                                channel = interleaved.Success ? int.Parse(interleaved.Groups[1].Value) : 0;
                                answer += "Transport: RTP/AVP/TCP;unicast;interleaved=" + channel + "-" + (channel + 1) + "\r\n";
                            }
                            answer += "Session: " + session + ";timeout=60\r\n\r\n";
                        }
                        else
                            answer += "Session: " + session + "\r\n\r\n";
                    }
                    Write(stream, Encoding.ASCII.GetBytes(answer.Replace("{cseq}", cseq)));
                    if (first[0] == "PLAY" && answer.StartsWith("RTSP/1.0 200"))
                    {
                        UdpClient u = udp;
                        IPEndPoint to = target;
                        Action<byte[]> send = packet =>
                        {
                            if (u != null)
                                u.Client.SendTo(packet, 4, packet.Length - 4, SocketFlags.None, to);
                            else
                                Write(stream, packet);
                        };
                        int c = channel;
                        new Thread(() => { try { play(send, c); } catch (Exception) { } }) { IsBackground = true }.Start();
                    }
                    else if (first[0] == "TEARDOWN")
                        return;
                }
            }
            finally
            {
                if (udp != null)
                    udp.Close();
                if (rtcp != null)
                    rtcp.Close();
            }
        }

        /// <summary>
        /// H.264 on the channel, 25 frames a second: the SPS, the PPS and a marked IDR slice a frame; until sending fails.
        /// </summary>
        public static void SendH264(Action<byte[]> send, int channel)
        {
            byte[] sps = Convert.FromBase64String(Sps), pps = Convert.FromBase64String(Pps);
            byte[] idr = Convert.FromBase64String(Picture);
            Stopwatch clock = Stopwatch.StartNew();
            for (int n = 0; ; n++)
            {
                uint timestamp = (uint)(n * 3600);
                send(Rtp(channel, 96, 3 * n, timestamp, false, sps));
                send(Rtp(channel, 96, 3 * n + 1, timestamp, false, pps));
                send(Rtp(channel, 96, 3 * n + 2, timestamp, true, idr));
                Thread.Sleep((int)Math.Max(0, (n + 1) * 40 - clock.ElapsedMilliseconds));
            }
        }

        /// <summary>The SDP of one H.264 track (trackID=1) of the stand-ins' stream, named name.</summary>
        public static string H264Sdp(string name)
        {
            return "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=" + name + "\r\nt=0 0\r\na=control:*\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n"
                + "a=framerate:25\r\na=fmtp:96 packetization-mode=1;sprop-parameter-sets=" + Sps + "," + Pps + "\r\na=control:trackID=1\r\n";
        }

        /// <summary>
        /// A microphone's sound in G.711 mu-law (8000 Hz, mono): the given number of samples of a 500 Hz tone, each a G.711 code
        /// (sign, 3 bits of exponent, 4 of mantissa, inverted).
        /// </summary>
        public static byte[] Tone(int samples)
        {
            byte[] sound = new byte[samples];
            for (int i = 0; i < samples; i++)
            {
                int sample = (int)(8000 * Math.Sin(2 * Math.PI * 500 * i / 8000)), sign = sample < 0 ? 0x80 : 0;
                int magnitude = Math.Abs(sample) + 0x84, exponent = 7;
                while (exponent > 0 && (magnitude & (0x4000 >> (7 - exponent))) == 0)
                    exponent--;
                sound[i] = (byte)~(sign | exponent << 4 | (magnitude >> (exponent + 3)) & 0x0F);
            }
            return sound;
        }

        /// <summary>An RTP packet (SSRC 1) in an interleaved frame: '$', the channel, the 16-bit length.</summary>
        public static byte[] Rtp(int channel, int payloadType, int sequence, uint timestamp, bool marker, params byte[] payload)
        {
            byte[] packet = new byte[16 + payload.Length];
            packet[0] = (byte)'$';
            packet[1] = (byte)channel;
            packet[2] = (byte)((12 + payload.Length) >> 8);
            packet[3] = (byte)(12 + payload.Length);
            packet[4] = 0x80;
            packet[5] = (byte)((marker ? 0x80 : 0) | payloadType);
            packet[6] = (byte)(sequence >> 8);
            packet[7] = (byte)sequence;
            for (int i = 0; i < 4; i++)
                packet[8 + i] = (byte)(timestamp >> (24 - 8 * i));
            packet[15] = 1;
            Buffer.BlockCopy(payload, 0, packet, 16, payload.Length);
            return packet;
        }

        /// <summary>The key=value pairs after the '?' of a request target, keys in any case; keys and values unescaped, '+' a space.</summary>
        public static Dictionary<string, string> Query(string target)
        {
            var query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int q = target.IndexOf('?');
            foreach (string pair in (q < 0 ? "" : target.Substring(q + 1)).Split('&').Where(p => p.Contains("=")))
                query[Uri.UnescapeDataString(pair.Substring(0, pair.IndexOf('=')))] = Uri.UnescapeDataString(pair.Substring(pair.IndexOf('=') + 1).Replace('+', ' '));
            return query;
        }

        public static void Write(Stream stream, byte[] bytes)
        {
            lock (stream)
                stream.Write(bytes, 0, bytes.Length);
        }

        public static string Md5(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }
    }
}
