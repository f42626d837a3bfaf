// Stand-in for a B-series camera (the device 001 b900Cam drives) on 127.0.0.1: its web server, its data port and
// its answer to the search, for the network SDK stand-in (stubs/HHNetClient).
// Web: the BS-series stand-in's server (stubs/BSSeriesDevice: the same `<name>_cgi?action=get|set&user=&pwd=` dialect,
// and the RTSP stream av{channel}_{profile}) with the B-series pages: systeminfo_cgi (devicemodel), motion_cgi,
// alarmstate_cgi, and /sysinfo.asp, the page the firmware versions are read from.
// Data port: a protocol of this stand-in and stubs/HHNetClient alone, little-endian over TCP. A request is
// int op, int arg, int length, then length bytes; an answer is int code (HHERR_CODE), int length, then length bytes.
//   1 logon ("login\0password\0")   -> 0, or 100 for a wrong login
//   2 server info                    -> HH_SERVER_INFO (044) of the device
//   3 get config (arg command, int channel)          -> the block of that command
//   4 set config (arg command, int channel, block)   -> 0; the block is what a get of it hands back
//   5 open channel (arg: stream << 8 | channel, "login\0password\0") -> HH_CHANNEL_INFO (016), then one answer a
//     frame, HV_FRAME_HEAD (024) and the data, at 10 frames a second until the client closes the connection
//   6 watch alarms ("login\0password\0") -> 0, then one answer, an ALARM_MSG_NOTIFY (044), at each alarm change
// A request of any other op (an HTTP request sent to this port) ends the connection.
// The blocks are the 016/044 structs as Marshal lays them out, so the SDK stand-in only moves bytes.
// Search: a "HHNET search" datagram to 127.0.0.1:SearchPort is answered with int machine type, int channels,
// ushort data port, ushort web port, 6 bytes MAC, then the name.
// Video: a group of H.264 Annex-B pictures (176x144, a white square moving over grey), made once with 026's
// VideoEncoder; the I frame carries _EXT_FRAME_VIDEO_HEAD (016) with the size and rate.
// Run: mono BSeriesDevice.exe [httpPort=8080] [rtspPort=554] [login=admin] [password=admin] [dataPort=5000]; each line on its
// input sets the motion and input alarm it names ("motion", "input", "motion input"; any other line clears them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using BSSeriesDevice;
using Peldatro.BSeries.CamSettings;
using StandIns;
using VideoSource;

namespace BSeriesDevice
{
    public sealed class BSeriesCamera : IDisposable
    {
        public const string Model = "B2720", FirmwareVersion = "3.1.0.0.5.18", WebVersion = "2.1.5";
        /// <summary>The UDP port stubs/HHNetClient sends its search to.</summary>
        public const int SearchPort = 19048;
        public const int Width = 176, Height = 144, FrameRate = 10;
        public static readonly byte[] Mac = { 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x6E };

        private const int Logon = 1, ServerInfo = 2, GetConfig = 3, SetConfig = 4, OpenChannel = 5, WatchAlarms = 6;
        private const int Ok = (int)HHERR_CODE.HHERR_SUCCESS, WrongLogin = (int)HHERR_CODE.HHNET_HHNOPPARAM,
            NotLoggedOn = (int)HHERR_CODE.HHERR_NOT_LOGON, Refused = (int)HHERR_CODE.HHERR_COMMAND_FAILURE;

        private static readonly byte[][] Pictures = new[]
        {
            "AAAAAWdkAAqssgWJ2AiAAAH0gAAnEAeJEyQAAAABaOvHLIsAAAFliIQ//t+W8lVilCGvpwXket0OjxOKApDDlv0wAQ7eBFyfbuf9gF2d7zZc6FmGX+pjlVJwmSihbZ3MXW25fsUOKzTHLZwp",
            "AAAAAUGaOx8AGrOje9JP8pas9ceCdnMBCfE=",
            "AAAAAUGaTwhkymH/ABjjq+fAA4sb+GCrs18c772c9Jr2dipp",
            "AAAAAUGacnhDyZTA/wAXJaVSVRBIbdgXLR7J4S1rJGA=",
            "AAAAAUGaknhDyZTA/wAVtaVSVRBIbNcXLR7J4S1rJeA=",
            "AAAAAUGasnhDyZTA/wAUV4Tr+QhQo461qpaN35uQ2Pc/",
            "AAAAAUGa0nhDyZTA/wATCO+oT6acy1S9fyTqQU5Y6lkW7LdwLA==",
            "AAAAAUGa8nhDyZTA/wAfPApaWl//49L/d7RpXaomxyMzOM6tkAv2fQ8rrDC6",
            "AAAAAUGbEnhDyZTA/wAfPAhQktvX/S4ECeS7MPJUXHZqxsNwI19E9pU=",
            "AAAAAUGbMnhDyZTA/wAfLwnWWBBZvfEgW7x9gos="
        }.Select(Convert.FromBase64String).ToArray();

        public readonly Device Web;
        /// <summary>Config command -> the block the device hands back for it.</summary>
        public readonly Dictionary<int, byte[]> Blocks = new Dictionary<int, byte[]>();
        private readonly TcpListener data;
        private readonly List<Stream> watchers = new List<Stream>();
        private bool motionAlarm, inputAlarm;
        private volatile bool stopped;
        private UdpClient search;

        public BSeriesCamera(string login = "admin", string password = "admin", int httpPort = 0, int rtspPort = 0, int dataPort = 0)
        {
            data = new TcpListener(IPAddress.Loopback, dataPort);
            data.Start();
            Web = new Device(login, password, httpPort, rtspPort);
            Page("systeminfo_cgi", "softwareversion", FirmwareVersion, "devicemodel", Model, "hostname", Model, "channelnum", "1",
                "standard", "PAL", "deviceid", "1", "zenrorel", "0");
            Page("motion_cgi", "MotionSwitch", "open", "Sensitivity", "3", "Time1Switch", "open", "Time1_BgnHour", "8",
                "Time1_BgnMinute", "0", "Time1_EndHour", "20", "Time1_EndMinute", "30");
            // the kernel version in the form of the older models and the web version in both forms (B1710 series: the WEB input)
            Page("/sysinfo.asp", "document.outcfg_frm.sys_ver.value", "'" + FirmwareVersion + "';",
                "$s(\"page_ver\").value", "\"" + WebVersion + "\";", "<input name=\"WEB\" value", "\"" + WebVersion + "\" />");

            DVS_Parameter_New parameter = Zero<DVS_Parameter_New>();
            parameter.dwSize = Marshal.SizeOf(typeof(DVS_Parameter_New));
            Encoding.ASCII.GetBytes(Model).CopyTo(parameter.sysName, 0);
            parameter.sysInputNum = 1;
            parameter.sysID = 1;
            parameter.sysVer = 0x3100;
            parameter.sysVideo[0].dwSize = Marshal.SizeOf(typeof(VIDEO_CONFIG_NEW));
            parameter.sysVideo[0].stMainVEncCtrl = new HH_VENC_CTRL_ST { Open = 1, EncType = (int)VideoFormat.H264, Width = Width, Height = Height,
                KeyInterval = Pictures.Length, Bitrate = 64, FrameRate = FrameRate };
            parameter.sysVideo[0].stMinVEncCtrl = parameter.sysVideo[0].stMainVEncCtrl;
            parameter.sysAudio[0] = new AUDIO_CONFIG { Type = 3, SampleBitrate = 8000, Bitrate = 64 };
            parameter.sysNet.IPAddr = BitConverter.ToUInt32(IPAddress.Loopback.GetAddressBytes(), 0);
            parameter.sysNet.ComPortNo = (ushort)DataPort;
            parameter.sysNet.WebPortNo = (ushort)Web.HttpPort;
            parameter.sysNet.RT8139MAC = Mac;
            Blocks[(int)HHCMD_NET.HHCMD_GET_ALL_PARAMETER_NEW] = Bytes(parameter);
            USER_CONFIG user = Zero<USER_CONFIG>();
            user.Level = 1;
            Encoding.ASCII.GetBytes(login).CopyTo(user.Name, 0);
            Encoding.ASCII.GetBytes(password).CopyTo(user.Password, 0);
            Blocks[(int)HHCMD_NET.HHCMD_GET_USER_CONFIG] = Bytes(user);
            WF_NET_CONFIG wifi = Zero<WF_NET_CONFIG>();
            wifi.dwSize = Marshal.SizeOf(typeof(WF_NET_CONFIG));
            wifi.macAddress = Mac;
            Blocks[(int)HHCMD_NET.HHCMD_GET_WFNET] = Bytes(wifi);
            DeviceServer.Listen(data, client => Serve(client.GetStream()));
        }

        public int DataPort { get { return ((IPEndPoint)data.LocalEndpoint).Port; } }

        private void Page(string name, params string[] pairs)
        {
            var page = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                page[pairs[i]] = pairs[i + 1];
            Web.Pages[name] = page;
        }

        /// <summary>A struct with every array at its marshalled length, all zero.</summary>
        private static T Zero<T>()
        {
            IntPtr block = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            try
            {
                Marshal.Copy(new byte[Marshal.SizeOf(typeof(T))], 0, block, Marshal.SizeOf(typeof(T)));
                return (T)Marshal.PtrToStructure(block, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(block);
            }
        }

        private static byte[] Bytes(object value)
        {
            byte[] bytes = new byte[Marshal.SizeOf(value)];
            IntPtr block = Marshal.AllocHGlobal(bytes.Length);
            try
            {
                Marshal.StructureToPtr(value, block, false);
                Marshal.Copy(block, bytes, 0, bytes.Length);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(block);
            }
        }

        private static T Struct<T>(byte[] bytes, int offset)
        {
            IntPtr block = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            try
            {
                Marshal.Copy(bytes, offset, block, Marshal.SizeOf(typeof(T)));
                return (T)Marshal.PtrToStructure(block, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(block);
            }
        }

        private static void Answer(Stream stream, int code, byte[] bytes)
        {
            byte[] answer = new byte[8 + bytes.Length];
            BitConverter.GetBytes(code).CopyTo(answer, 0);
            BitConverter.GetBytes(bytes.Length).CopyTo(answer, 4);
            bytes.CopyTo(answer, 8);
            lock (stream)
                stream.Write(answer, 0, answer.Length);
        }

        private static byte[] Read(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(bytes, read, count - read)) <= 0)
                    throw new EndOfStreamException();
            return bytes;
        }

        private bool LoginMatches(byte[] payload)
        {
            string[] login = Encoding.ASCII.GetString(payload).Split('\0');
            return login.Length > 1 && login[0] == Web.Login && login[1] == Web.Password;
        }

        private void Serve(Stream stream)
        {
            bool loggedOn = false;
            while (!stopped)
            {
                byte[] head = Read(stream, 12);
                int op = BitConverter.ToInt32(head, 0), arg = BitConverter.ToInt32(head, 4);
                if (op < Logon || op > WatchAlarms)
                    return;
                byte[] payload = Read(stream, BitConverter.ToInt32(head, 8));
                if (op == Logon || op == OpenChannel || op == WatchAlarms)
                {
                    loggedOn = LoginMatches(payload);
                    Answer(stream, loggedOn ? Ok : WrongLogin, op == OpenChannel && loggedOn ? ChannelInfo((uint)arg) : new byte[0]);
                    if (loggedOn && op == OpenChannel)
                        SendFrames(stream);
                    if (loggedOn && op == WatchAlarms)
                        Watch(stream);
                }
                else if (!loggedOn)
                    Answer(stream, NotLoggedOn, new byte[0]);
                else if (op == ServerInfo)
                    Answer(stream, Ok, Bytes(Info()));
                else if (op == GetConfig && arg == (int)HHCMD_NET.HHCMD_GET_ALARM_INFO)
                    Answer(stream, Ok, Bytes(AlarmStatus()));
                else if (op == GetConfig)
                    lock (Blocks)
                        Answer(stream, Blocks.ContainsKey(arg) ? Ok : Refused, Blocks.ContainsKey(arg) ? Blocks[arg] : new byte[0]);
                else if (op == SetConfig)
                {
                    Set(arg, BitConverter.ToInt32(payload, 0), payload.Skip(4).ToArray());
                    Answer(stream, Ok, new byte[0]);
                }
            }
        }

        /// <summary>A channel's audio goes into the all-parameter block, which is where it is read; any other block is kept under its command.</summary>
        private void Set(int command, int channel, byte[] block)
        {
            lock (Blocks)
            {
                if (command == (int)HHCMD_NET.HHCMD_SET_AUDIO_CONFIG)
                {
                    DVS_Parameter_New parameter = Struct<DVS_Parameter_New>(Blocks[(int)HHCMD_NET.HHCMD_GET_ALL_PARAMETER_NEW], 0);
                    parameter.sysAudio[channel] = Struct<AUDIO_CONFIG>(block, 0);
                    Blocks[(int)HHCMD_NET.HHCMD_GET_ALL_PARAMETER_NEW] = Bytes(parameter);
                }
                else
                    Blocks[command] = block;
            }
        }

        private static HHAV_INFO AvInfo()
        {
            return new HHAV_INFO { nVideoEncodeType = (uint)VideoFormat.H264, nVideoWidth = Width, nVideoHeight = Height,
                nAudioEncodeType = (uint)HH_AUDIO_ENCODER.HH_AENC_G711U, nAudioChannels = 1, nAudioBits = 16, nAudioSamples = 8000 };
        }

        private HH_SERVER_INFO Info()
        {
            HH_SERVER_INFO info = Zero<HH_SERVER_INFO>();
            Encoding.ASCII.GetBytes("127.0.0.1").CopyTo(info.szServerIP, 0);
            info.nServerPort = (uint)DataPort;
            Encoding.ASCII.GetBytes(Model).CopyTo(info.szDeviceName, 0);
            info.nDeviceID = 1;
            info.nServerChannelNum = 1;
            // the machine type of a B2720
            info.nMachineType = DVS_MACHINE_TYPE.NT40B900TN;
            info.bPalStandard = true;
            info.avInformation[0] = AvInfo();
            return info;
        }

        /// <summary>The stream is H.264 labelled NET_DVR_ENCODE_VIDEO_MPEG4 (MPEG-4 part 10): the type whose frames are recorded as they come.</summary>
        private static byte[] ChannelInfo(uint openChannel)
        {
            return Bytes(new HH_CHANNEL_INFO { nOpenChannelNo = openChannel & 0xFF, encodeVideoType = ENCODE_VIDEO_TYPE.NET_DVR_ENCODE_VIDEO_MPEG4, avInformation = AvInfo() });
        }

        private void SendFrames(Stream stream)
        {
            var ext = new _EXT_FRAME_VIDEO_HEAD { nStartFlag = 0x06070809, nVer = 1, nLength = (ushort)Marshal.SizeOf(typeof(_EXT_FRAME_VIDEO_HEAD)), nEndFlag = 0x0A0B0C0D,
                szFrameInfo = new EXT_FRAME_VIDEO { nVideoEncodeType = (ushort)VideoFormat.H264, nVideoWidth = Width, nVideoHeight = Height, nFrameRate = FrameRate, szReserve = new byte[7] } };
            for (uint n = 0; !stopped; n++)
            {
                byte[] picture = Pictures[n % Pictures.Length];
                ext.nTimestamp = n * 1000 / FrameRate;
                byte[] body = n % Pictures.Length == 0 ? Bytes(ext).Concat(picture).ToArray() : picture;
                byte[] frame = new byte[12 + body.Length];
                frame[2] = 1;
                frame[3] = (byte)(n % Pictures.Length == 0 ? STREAM_TYPE.HZ_VIDEO_FRAME_I : STREAM_TYPE.HZ_VIDEO_FRAME_P);
                BitConverter.GetBytes(body.Length).CopyTo(frame, 4);
                BitConverter.GetBytes(ext.nTimestamp).CopyTo(frame, 8);
                body.CopyTo(frame, 12);
                Answer(stream, Ok, frame);
                Thread.Sleep(1000 / FrameRate);
            }
        }

        private void Watch(Stream stream)
        {
            lock (watchers)
                watchers.Add(stream);
            try
            {
                // the client only closes this connection
                stream.ReadByte();
            }
            finally
            {
                lock (watchers)
                    watchers.Remove(stream);
            }
        }

        private ALARM_STATUS_OUTPUT AlarmStatus()
        {
            ALARM_STATUS_OUTPUT status = Zero<ALARM_STATUS_OUTPUT>();
            DateTime now = DateTime.Now;
            status.month = (byte)now.Month;
            status.day = (byte)now.Day;
            status.hour = (byte)now.Hour;
            status.minute = (byte)now.Minute;
            status.second = (byte)now.Second;
            // one bit a channel
            status.statusMotionAlarm = (byte)(motionAlarm ? 1 : 0);
            status.statusSensorAlarm = (byte)(inputAlarm ? 1 : 0);
            return status;
        }

        /// <summary>Sets the motion and input alarm of the channel: its alarmstate_cgi page and a message to each watching client.</summary>
        public void SetAlarm(bool motion, bool input)
        {
            ALARM_MSG_NOTIFY notify;
            lock (watchers)
            {
                motionAlarm = motion;
                inputAlarm = input;
                string now = DateTime.Now.ToString("yyyy-MM-dd") + " time=" + DateTime.Now.ToString("HH:mm:ss");
                var page = new List<string>();
                if (motion)
                    page.AddRange(new[] { "Alarm Type=MotionDetection channel", "0 date=" + now });
                if (input)
                    page.AddRange(new[] { "Alarm Type=SensorAlarm channel", "0 date=" + now });
                Page("alarmstate_cgi", page.Count > 0 ? page.ToArray() : new[] { "No Alarm", "" });
                notify = new ALARM_MSG_NOTIFY { dwServerPort = (uint)DataPort, alarmStatus = AlarmStatus() };
                foreach (Stream watcher in watchers)
                    try { Answer(watcher, Ok, Bytes(notify)); } catch (Exception) { }
            }
        }

        /// <summary>Answers each search datagram sent to 127.0.0.1:port, until disposed.</summary>
        public void AnswerSearch(int port = SearchPort)
        {
            search = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            byte[] answer = BitConverter.GetBytes((int)DVS_MACHINE_TYPE.NT40B900TN).Concat(BitConverter.GetBytes(1))
                .Concat(BitConverter.GetBytes((ushort)DataPort)).Concat(BitConverter.GetBytes((ushort)Web.HttpPort)).Concat(Mac)
                .Concat(Encoding.ASCII.GetBytes(Model)).ToArray();
            DeviceServer.AnswerDatagrams(search, "HHNET search", search, from => from, () => answer);
        }

        public void Dispose()
        {
            stopped = true;
            Web.Dispose();
            data.Stop();
            if (search != null)
                search.Close();
            lock (watchers)
                watchers.ForEach(w => w.Close());
        }

        public static void Main(string[] args)
        {
            Func<int, string, string> arg = (i, def) => args.Length > i ? args[i] : def;
            var camera = new BSeriesCamera(arg(2, "admin"), arg(3, "admin"), int.Parse(arg(0, "8080")), int.Parse(arg(1, "554")), int.Parse(arg(4, "5000")));
            camera.AnswerSearch();
            Console.WriteLine("B-series stand-in: HTTP 127.0.0.1:{0}, RTSP 127.0.0.1:{1}, data 127.0.0.1:{2}, search UDP 127.0.0.1:{3}; "
                + "a line sets the alarms it names (motion, input; none clears them); Ctrl+C stops it.", camera.Web.HttpPort, camera.Web.RtspPort, camera.DataPort, SearchPort);
            for (string line; (line = Console.ReadLine()) != null;)
                camera.SetAlarm(line.Contains("motion"), line.Contains("input"));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
