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
//     frame, HV_FRAME_HEAD (024) and the data, at 10 frames a second, each picture followed by its sound (a 500 Hz
//     tone in G.711 mu-law, as the HHAV_INFO says), until the client closes the connection
//   6 watch alarms ("login\0password\0") -> 0, then one answer, an ALARM_MSG_NOTIFY (044), at each alarm change
//   7 update (arg UPDATE_TYPE, int offset, int size, the bytes) -> 0; the file, once all there, is kept (Uploads)
//   8 search records (HH_SEARCH_REC_FILE from recType to szDir) -> an HH_FILE_INFO a record of the date and channel of
//     szDir ("#yyyy-MM-dd\ipcam\1") that overlaps szTime1-szTime2 ("HH:mm"): "R010 ", the start, the end at 85, the path
//   9 open file (the path) -> the record: "HHDV" MP6_FILE_HEAD (024) of the stream's HHAV_INFO, then the frames as the channel
//     sent them
//  10 talk ("login\0password\0") -> HH_TALK_INFO (016); 11 talk data (the sound) -> 0, the bytes counted (TalkBytes)
// PTZ is a set config of HHNET_GET_SET_PAN_CTRL (a PAN_CTRL): the device keeps the last one and hands it back.
// The records (SD card): each channel connection's frames, a new record at the first I frame after a minute; the oldest
// goes when there are more than 60.
// A request of any other op (an HTTP request sent to this port) ends the connection.
// The blocks are the 016/044 structs as Marshal lays them out, so the SDK stand-in only moves bytes.
// Search: a "HHNET search" datagram to 127.0.0.1:SearchPort is answered with int machine type, int channels,
// ushort data port, ushort web port, 6 bytes MAC, then the name.
// Video: a group of H.264 Annex-B pictures (1280x720, a size 001 lists for a B2720: a white square moving over grey),
// made once with FFmpeg's libx264; the I frame carries _EXT_FRAME_VIDEO_HEAD (016) with the size and rate, a sound frame
// _EXT_FRAME_AUDIO_HEAD. A frame head's time stamp counts the device clock's (the machine's uptime) ticks of 40 ms (25 a
// second, as 033's MP6 reader counts them), an extension head's its milliseconds.
// Run: mono BSeriesDevice.exe [httpPort=8080] [rtspPort=554] [login=admin] [password=admin] [dataPort=5000]; each line on its
// input sets the motion and input alarm it names ("motion", "input", "motion input"; any other line clears them).
using System;
using System.Collections.Generic;
using System.Globalization;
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
        public const int Width = 1280, Height = 720, FrameRate = 10;
        public static readonly byte[] Mac = { 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x6E };

        private const int Logon = 1, ServerInfo = 2, GetConfig = 3, SetConfig = 4, OpenChannel = 5, WatchAlarms = 6, Update = 7,
            SearchRecords = 8, OpenFile = 9, Talk = 10, TalkData = 11;
        private const int Ok = (int)HHERR_CODE.HHERR_SUCCESS, WrongLogin = (int)HHERR_CODE.HHNET_HHNOPPARAM,
            NotLoggedOn = (int)HHERR_CODE.HHERR_NOT_LOGON, Refused = (int)HHERR_CODE.HHERR_COMMAND_FAILURE;

        private static readonly byte[][] Pictures = new[]
        {
            "AAAAAWdkADKsTCICgC3YCIAAAAMAgAAACgeMGQjAAAAAAWjoQwRLIsAAAAABZYiCH//+tc7NgYvmYyxKcWHO0yQAAAMAAAMAAAMAAEzkFXdc6zxrXAAAAwAABzAADdAAJmAAewABkgAHEAAfwACZAAQ0AB9gAMUAB1gAAAMAAAMAAAMAAAMAAAMAAcNQSqCH/4RofeZCV4bMQwAAAwAAAwAAAwAAAwAAAwAAAwAAAwBQQ9m9YVD7NYxeIaUgAAADAAADAAADAAADAAADAAADAAADAAADAAADAAADAAADAAADAAADAAADAAADAAADAAADAAADAAADAAADAAADAAADAAADAAADAAADAALf",
            "AAAAAUGaHY//AAADAAADAAADABBs/aCilrLtrMWNNkqPhoPnOeTjrwAAAwAADYgAE1BXD1WTB6TIFQUqE14FSXkywAAAAwAAAwAAEPA=",
            "AAAAAUGaK/BBkymH/wAAAwAAAwAAAwAN3e6bJCGY3XCdIjVqo+Gg+c55OOvAAAADAANiAATUFcPVZMHnCQKgpUJrwKkvJlgAAAMAAAMAAAMCkw==",
            "AAAAAUGaOTwQeTKYHwAAAwAAAwAAAwALrkMQUUtZdtZgg8CaI+Gg+c55OOvAAAADAANiAATUFcPVZMHnCQKgpUJrwKkvJlgAAAMAAAMAAAMDFg==",
            "AAAAAUGaSXwQfkymAf8AAAMAAAMAAAMACbZ+0FFLWXbWYIPAmiPhoPnOeTjrwAAAAwADYgAE1BXD1WTB5wkCoKVCa8CpLyZYAAADAAADAAADA6c=",
            "AAAAAUGaWbwQf5MpgB8AAAMAAAMAAAMAB/b3TZIQzG64TpEatVHw0HznPJx14AAAAwABsQACagrh6rJg84SBUFKhNeBUl5MsAAADAAADAAADAi8=",
            "AAAAAUGaafwQf+TKYAH/AAADAAADAAADAAbG902SEMxuuE6RGrVR8NB85zycdeAAAAMAAbEAAmoK4eqyYPOEgVBSoTXgVJeTLAAAAwAAAwAAAwKn",
            "AAAAAUGaeI8EH/5MpgAH/wAAAwAAAwAAAwAFsyGIKKWsu2swQeBNEfDQfOc8nHXgAAADAAGxAAJqCuHqsmDzhIFQUqE14FSXkywAAAMAAAMAAAMDKw==",
            "AAAAAUGaiJ8EH/+TKYAAfwAAAwAAAwAAAwAEuz9oKKWsu2swQeBNEfDQfOc8nHXgAAADAAGxAAJqCuHqsmDzhIFQUqE14FSXkywAAAMAAAMAAAMDug==",
            "AAAAAUGamK8EH//kymAAB/8AAAMAAAMAAAMAA+V7pskIZjdcJ0iNWqj4aD5znk468AAAAwAA2IABNQVw9VkwecJAqClQmvAqS8mWAAADAAADAAADAj4="
        }.Select(Convert.FromBase64String).ToArray();

        /// <summary>The commands whose block is a field of the all-parameter block (one element a channel where it is an array).</summary>
        private static readonly Dictionary<HHCMD_NET, string> Fields = new Dictionary<HHCMD_NET, string>
        {
            { HHCMD_NET.HHCMD_GET_VIDEOCFG_NEW, "sysVideo" }, { HHCMD_NET.HHCMD_SET_VIDEO_CONFIG_NEW, "sysVideo" },
            { HHCMD_NET.HHCMD_SET_VMOTION_CONFIG_NEW, "sysVideoMotion" }, { HHCMD_NET.HHCMD_GET_AUDIO_CONFIG, "sysAudio" },
            { HHCMD_NET.HHCMD_SET_AUDIO_CONFIG, "sysAudio" }, { HHCMD_NET.HHCMD_SET_NET_CONFIG, "sysNet" }, { HHCMD_NET.HHCMD_SET_COM_CONFIG, "sysCom" },
            { HHCMD_NET.HHCMD_GET_SENSORCFG_NEW, "sysSensor" }, { HHCMD_NET.HHCMD_SET_SENSOR_ALARM_NEW, "sysSensor" },
            { HHCMD_NET.HHCMD_GET_USER_CONFIG, "sysUser" }, { HHCMD_NET.HHCMD_SET_USER_CONFIG, "sysUser" },
            { HHCMD_NET.HHCMD_GET_EXTINFO, "sysExtConfig" }, { HHCMD_NET.HHCMD_SET_EXTINFO, "sysExtConfig" },
            { HHCMD_NET.HHCMD_GET_RECORD_CONFIG, "TimerRecordCfg" }, { HHCMD_NET.HHCMD_SET_RECORD_CONFIG, "TimerRecordCfg" },
            { HHCMD_NET.HHCMD_GET_SHOOT_CONFIG, "TimerShootCfg" }, { HHCMD_NET.HHCMD_SET_SHOOT_CONFIG, "TimerShootCfg" },
            { HHCMD_NET.HHCMD_GET_USERDATA, "userData" }, { HHCMD_NET.HHCMD_SET_USERDATA, "userData" }
        };
        /// <summary>A set command of a block of its own -> the get command that hands the block back.</summary>
        private static readonly Dictionary<HHCMD_NET, HHCMD_NET> Gets = new Dictionary<HHCMD_NET, HHCMD_NET>
        {
            { HHCMD_NET.HHCMD_SET_VIDEO_SIGNAL_CONFIG, HHCMD_NET.HHCMD_GET_VIDEO_SIGNAL_CONFIG }, { HHCMD_NET.HHCMD_SET_WFNET, HHCMD_NET.HHCMD_GET_WFNET },
            { HHCMD_NET.HHCMD_SET_NTP, HHCMD_NET.HHCMD_GET_NTP }, { HHCMD_NET.HHCMD_SET_MAIL, HHCMD_NET.HHCMD_GET_MAIL },
            { HHCMD_NET.HHCMD_SET_FTP_CONFIG, HHCMD_NET.HHCMD_GET_FTP_CONFIG }, { HHCMD_NET.HHCMD_SET_UPNP, HHCMD_NET.HHCMD_GET_UPNP },
            { HHCMD_NET.HHCMD_SET_VPN_CONFIG, HHCMD_NET.HHCMD_GET_VPN_CONFIG }, { HHCMD_NET.NETCMD_SET_VI_CFG, HHCMD_NET.NETCMD_GET_VI_CFG },
            { HHCMD_NET.NETCMD_SET_VI_SENSOR, HHCMD_NET.NETCMD_GET_VI_SENSOR }, { HHCMD_NET.HHNET_SET_SYS_MEDIA_SERVER_CONFIG, HHCMD_NET.HHCMD_GET_EXT_DATA_CONFIG }
        };

        public readonly Device Web;
        /// <summary>Update type (UPDATE_TYPE) -> the last file uploaded with it.</summary>
        public readonly Dictionary<int, byte[]> Uploads = new Dictionary<int, byte[]>();
        /// <summary>The SD card's records, oldest first.</summary>
        public readonly List<Record> Records = new List<Record>();
        /// <summary>The bytes of sound the talk has sent to the device.</summary>
        public long TalkBytes;
        /// <summary>
        /// Key(command, channel) -> the block the device hands back for it: the all-parameter block, and each block of its own
        /// (a set of any other command is kept under its own key).
        /// </summary>
        public readonly Dictionary<long, byte[]> Blocks = new Dictionary<long, byte[]>();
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
            // the pages of the BS-series that the B-series driver does not ask for
            foreach (string page in new[] { "pwdgrp_cgi", "network_cgi", "ddns_cgi", "videoformat_cgi", "videocoding_cgi" })
                Web.Pages.Remove(page);
            Web.Page("systeminfo_cgi", "softwareversion", FirmwareVersion, "devicemodel", Model, "hostname", Model, "channelnum", "1",
                "standard", "PAL", "deviceid", "1", "zenrorel", "0");
            Web.Page("motion_cgi", "MotionSwitch", "open", "Sensitivity", "3", "Time1Switch", "open", "Time1_BgnHour", "8",
                "Time1_BgnMinute", "0", "Time1_EndHour", "20", "Time1_EndMinute", "30", "DetectArea0_x", "320", "DetectArea0_y", "180",
                "DetectArea0_w", "640", "DetectArea0_h", "360");
            // the kernel version in the form of the older models and the web version in both forms (B1710 series: the WEB input)
            Web.Page("/sysinfo.asp", "document.outcfg_frm.sys_ver.value", "'" + FirmwareVersion + "';",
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
            parameter.sysUser[0].Level = 1;
            Encoding.ASCII.GetBytes(login).CopyTo(parameter.sysUser[0].Name, 0);
            Encoding.ASCII.GetBytes(password).CopyTo(parameter.sysUser[0].Password, 0);
            Blocks[(int)HHCMD_NET.HHCMD_GET_ALL_PARAMETER_NEW] = ToolsClass.StructToByte(parameter);
            WF_NET_CONFIG wifi = Zero<WF_NET_CONFIG>();
            wifi.dwSize = Marshal.SizeOf(typeof(WF_NET_CONFIG));
            wifi.macAddress = Mac;
            Blocks[(int)HHCMD_NET.HHCMD_GET_WFNET] = ToolsClass.StructToByte(wifi);
            // the image (brightness, hue, contrast, saturation, sharpness, colour gains, gamma) at mid-scale
            VIDEO_IN_CFG_S image = Zero<VIDEO_IN_CFG_S>();
            image.dwSize = (uint)Marshal.SizeOf(typeof(VIDEO_IN_CFG_S));
            image.struViSensor.byBrightness = image.struViSensor.byHue = image.struViSensor.byContrast = image.struViSensor.bySaturation =
                image.struViSensor.bySharpness = image.struViSensor.byRed = image.struViSensor.byBlue = image.struViSensor.byGamma = 128;
            Blocks[(int)HHCMD_NET.NETCMD_GET_VI_CFG] = ToolsClass.StructToByte(image);
            DeviceServer.Listen(data, client => Serve(client.GetStream()));
        }

        public int DataPort { get { return ((IPEndPoint)data.LocalEndpoint).Port; } }
        /// <summary>The clients watching the alarms.</summary>
        public int Watchers { get { lock (watchers) return watchers.Count; } }

        /// <summary>A struct with every array at its marshalled length, all zero.</summary>
        private static T Zero<T>()
        {
            return (T)ToolsClass.ByteToStruct(new byte[Marshal.SizeOf(typeof(T))], typeof(T));
        }

        /// <summary>The key of a block in Blocks: a block of channel 0 is kept under its command.</summary>
        public static long Key(int command, int channel)
        {
            return (long)channel << 32 | (uint)command;
        }

        /// <summary>The offset and length in the all-parameter block of a field's element for the channel.</summary>
        private static int Offset(string field, int channel, out int length)
        {
            Type type = typeof(DVS_Parameter_New).GetField(field).FieldType;
            length = Marshal.SizeOf(type.IsArray ? type.GetElementType() : type);
            return (int)Marshal.OffsetOf(typeof(DVS_Parameter_New), field) + (type.IsArray ? channel * length : 0);
        }

        /// <summary>The block a get of the command for the channel hands back, or null.</summary>
        private byte[] Block(int command, int channel)
        {
            string field;
            int length;
            byte[] block;
            if (Fields.TryGetValue((HHCMD_NET)command, out field))
                return Blocks[(int)HHCMD_NET.HHCMD_GET_ALL_PARAMETER_NEW].Skip(Offset(field, channel, out length)).Take(length).ToArray();
            return Blocks.TryGetValue(Key(command, command == (int)HHCMD_NET.HHCMD_GET_ALL_PARAMETER_NEW ? 0 : channel), out block) ? block : null;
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
            byte[] upload = null;
            while (!stopped)
            {
                byte[] head = Read(stream, 12);
                int op = BitConverter.ToInt32(head, 0), arg = BitConverter.ToInt32(head, 4);
                if (op < Logon || op > TalkData)
                    return;
                byte[] payload = Read(stream, BitConverter.ToInt32(head, 8));
                if (op == Logon || op == OpenChannel || op == WatchAlarms || op == Talk)
                {
                    loggedOn = LoginMatches(payload);
                    Answer(stream, loggedOn ? Ok : WrongLogin, op == OpenChannel && loggedOn ? ChannelInfo((uint)arg) : op == Talk && loggedOn ? TalkInfo() : new byte[0]);
                    if (loggedOn && op == OpenChannel)
                        SendFrames(stream);
                    if (loggedOn && op == WatchAlarms)
                        Watch(stream);
                }
                else if (!loggedOn)
                    Answer(stream, NotLoggedOn, new byte[0]);
                else if (op == ServerInfo)
                    Answer(stream, Ok, ToolsClass.StructToByte(Info()));
                else if (op == GetConfig && arg == (int)HHCMD_NET.HHCMD_GET_ALARM_INFO)
                    Answer(stream, Ok, ToolsClass.StructToByte(AlarmStatus()));
                else if (op == GetConfig)
                    lock (Blocks)
                    {
                        byte[] block = Block(arg, BitConverter.ToInt32(payload, 0));
                        Answer(stream, block != null ? Ok : Refused, block ?? new byte[0]);
                    }
                else if (op == Update)
                {
                    int offset = BitConverter.ToInt32(payload, 0), size = BitConverter.ToInt32(payload, 4);
                    if (offset == 0)
                        upload = new byte[size];
                    Array.Copy(payload, 8, upload, offset, payload.Length - 8);
                    if (offset + payload.Length - 8 == size)
                        lock (Uploads)
                            Uploads[arg] = upload;
                    Answer(stream, Ok, new byte[0]);
                }
                else if (op == SearchRecords)
                    Answer(stream, Ok, Search(payload));
                else if (op == OpenFile)
                    lock (Records)
                    {
                        Record record = Records.FirstOrDefault(r => r.Path == Encoding.ASCII.GetString(payload));
                        Answer(stream, record != null ? Ok : Refused, record != null ? record.Data.ToArray() : new byte[0]);
                    }
                else if (op == TalkData)
                {
                    TalkBytes += payload.Length;
                    Answer(stream, Ok, new byte[0]);
                }
                else if (op == SetConfig)
                {
                    Set(arg, BitConverter.ToInt32(payload, 0), payload.Skip(4).ToArray());
                    Answer(stream, Ok, new byte[0]);
                }
            }
        }

        /// <summary>
        /// A block that is a field of the all-parameter block is written into it; a block of its own is kept where its get reads
        /// it; any other under its own command.
        /// </summary>
        private void Set(int command, int channel, byte[] block)
        {
            string field;
            HHCMD_NET get;
            int length;
            lock (Blocks)
                if (Fields.TryGetValue((HHCMD_NET)command, out field))
                    Array.Copy(block, 0, Blocks[(int)HHCMD_NET.HHCMD_GET_ALL_PARAMETER_NEW], Offset(field, channel, out length), Math.Min(length, block.Length));
                else
                    Blocks[Key(Gets.TryGetValue((HHCMD_NET)command, out get) ? (int)get : command, channel)] = block;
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
            return ToolsClass.StructToByte(new HH_CHANNEL_INFO { nOpenChannelNo = openChannel & 0xFF, encodeVideoType = ENCODE_VIDEO_TYPE.NET_DVR_ENCODE_VIDEO_MPEG4, avInformation = AvInfo() });
        }

        private void SendFrames(Stream stream)
        {
            var ext = new _EXT_FRAME_VIDEO_HEAD { nStartFlag = 0x06070809, nVer = 1, nLength = (ushort)Marshal.SizeOf(typeof(_EXT_FRAME_VIDEO_HEAD)), nEndFlag = 0x0A0B0C0D,
                szFrameInfo = new EXT_FRAME_VIDEO { nVideoEncodeType = (ushort)VideoFormat.H264, nVideoWidth = Width, nVideoHeight = Height, nFrameRate = FrameRate, szReserve = new byte[7] } };
            Record record = null;
            for (uint n = 0; !stopped; n++)
            {
                byte[] picture = Pictures[n % Pictures.Length];
                ext.nTimestamp = (uint)Environment.TickCount;
                byte[] body = n % Pictures.Length == 0 ? ToolsClass.StructToByte(ext).Concat(picture).ToArray() : picture;
                byte[] frame = new byte[12 + body.Length];
                frame[2] = 1;
                frame[3] = (byte)(n % Pictures.Length == 0 ? STREAM_TYPE.HZ_VIDEO_FRAME_I : STREAM_TYPE.HZ_VIDEO_FRAME_P);
                BitConverter.GetBytes(body.Length).CopyTo(frame, 4);
                BitConverter.GetBytes(ext.nTimestamp / 40).CopyTo(frame, 8);
                body.CopyTo(frame, 12);
                if (n % Pictures.Length == 0 && (record == null || DateTime.Now - record.Start >= TimeSpan.FromMinutes(1)))
                    record = NewRecord();
                SendAndKeep(stream, record, frame);
                SendAndKeep(stream, record, SoundFrame(ext.nTimestamp));
                Thread.Sleep(1000 / FrameRate);
            }
        }

        /// <summary>
        /// The sound of a frame's time, as the HHAV_INFO says (G.711 mu-law, 8000 Hz, mono): a 500 Hz tone after HV_FRAME_HEAD
        /// with the audio flag and _EXT_FRAME_AUDIO_HEAD (mu-law is 5 in the numbering 033's MP6 reader gives it).
        /// </summary>
        private static byte[] SoundFrame(uint milliseconds)
        {
            var ext = new _EXT_FRAME_AUDIO_HEAD { nStartFlag = 0x06070809, nVer = 1, nLength = (ushort)Marshal.SizeOf(typeof(_EXT_FRAME_AUDIO_HEAD)), nEndFlag = 0x0A0B0C0D,
                nTimestamp = milliseconds, szFrameInfo = new EXT_FRAME_AUDIO { nAudioEncodeType = 5, nAudioChannels = 1, nAudioBits = 16, nAudioSamples = 8000, szReserve = new byte[2] } };
            byte[] body = ToolsClass.StructToByte(ext).Concat(DeviceServer.Tone(8000 / FrameRate)).ToArray();
            byte[] frame = new byte[12 + body.Length];
            frame[2] = 1;
            frame[3] = (byte)STREAM_TYPE.HZ_AUDIO_FRAME_G711U;
            BitConverter.GetBytes(body.Length).CopyTo(frame, 4);
            BitConverter.GetBytes(milliseconds / 40).CopyTo(frame, 8);
            body.CopyTo(frame, 12);
            return frame;
        }

        /// <summary>A record of the SD card: an MP6 file and its span.</summary>
        public sealed class Record
        {
            public string Path;
            public DateTime Start, End;
            public readonly MemoryStream Data = new MemoryStream();
        }

        private Record NewRecord()
        {
            DateTime now = DateTime.Now;
            var record = new Record { Start = now, End = now, Path = string.Format(@"\mnt\sd\{0:yyyy-MM-dd}\ipcam1\{0:HH_mm_ssff}.264", now) };
            // MP6_FILE_HEAD as 001's Recorder writes it from the HHAV_INFO: "HHDV", the video encode type twice, the sound's in two bytes
            HHAV_INFO av = AvInfo();
            record.Data.Write(Encoding.ASCII.GetBytes("HHDV").Concat(new[] { (byte)av.nVideoEncodeType, (byte)av.nVideoEncodeType,
                (byte)(av.nAudioEncodeType >> 8), (byte)av.nAudioEncodeType }).Concat(new byte[8]).ToArray(), 0, 16);
            lock (Records)
            {
                Records.Add(record);
                if (Records.Count > 60)
                    Records.RemoveAt(0);
            }
            return record;
        }

        private static void SendAndKeep(Stream stream, Record record, byte[] frame)
        {
            Answer(stream, Ok, frame);
            lock (record.Data)
            {
                record.Data.Write(frame, 0, frame.Length);
                record.End = DateTime.Now;
            }
        }

        /// <summary>The records of the search's date and channel (the device has channel 1) that overlap its minutes.</summary>
        private byte[] Search(byte[] search)
        {
            string dir = Encoding.ASCII.GetString(search, 13, search.Length - 13).Split('\0')[0];
            DateTime day = DateTime.ParseExact(dir.Substring(1, 10), "yyyy-MM-dd", CultureInfo.InvariantCulture);
            DateTime from = day + TimeSpan.Parse(Encoding.ASCII.GetString(search, 1, 5), CultureInfo.InvariantCulture);
            DateTime to = day + TimeSpan.Parse(Encoding.ASCII.GetString(search, 7, 5), CultureInfo.InvariantCulture) + TimeSpan.FromMinutes(1);
            lock (Records)
                return Records.Where(r => dir.EndsWith(@"\ipcam\1") && r.Start < to && r.End >= from)
                    .SelectMany(r => Encoding.ASCII.GetBytes(string.Format(CultureInfo.InvariantCulture, "R010 {0,-80:yyyy-MM-dd HH:mm:ss}{1:yyyy-MM-dd HH:mm:ss} {2}",
                        r.Start, r.End, r.Path).PadRight(260, '\0'))).ToArray();
        }

        private static byte[] TalkInfo()
        {
            return ToolsClass.StructToByte(new HH_TALK_INFO { nAudioEncodeType = (uint)HH_AUDIO_ENCODER.HH_AENC_G711U, nAudioChannels = 1,
                nAudioSamples = 8000, nMachineType = (uint)DVS_MACHINE_TYPE.NT40B900TN });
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
                Web.Page("alarmstate_cgi", page.Count > 0 ? page.ToArray() : new[] { "No Alarm", "" });
                notify = new ALARM_MSG_NOTIFY { dwServerPort = (uint)DataPort, alarmStatus = AlarmStatus() };
                foreach (Stream watcher in watchers)
                    try { Answer(watcher, Ok, ToolsClass.StructToByte(notify)); } catch (Exception) { }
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
