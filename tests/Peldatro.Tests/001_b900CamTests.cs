using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using b900Cam;
using BSeriesDevice;
using Peldatro.Camera;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    /// <summary>
    /// B900Cam logs on, reads its model and settings and takes video through the maker's native HHNET client
    /// library (here stubs/HHNetClient), which talks to the loopback B-series stand-in (stubs/BSeriesDevice).
    /// </summary>
    public class B900CamTests
    {
        private static ConString Address(BSeriesCamera device, string password = "admin")
        {
            return new ConString { ip = "127.0.0.1", port = (ushort)device.DataPort, HttpPort = (ushort)device.Web.HttpPort, login = "admin", password = password };
        }

        [Fact]
        public void ACameraOfTypeNormalConnectsAndReadsItsModelAndItsVideoSize()
        {
            using (BSeriesCamera device = new BSeriesCamera())
            {
                IAMCamera cam = Peldatro.CamManager.CamManager.CreateCam(CamType.NORMAL, Address(device));
                Assert.Equal(HHERR_CODE.HHERR_SUCCESS, cam.Connect());
                Assert.Equal(ConStatus.Connected, cam.status);
                Assert.Equal(BSeriesCamera.Model, cam.CamModel);
                IAMVideoOptions video = cam.GetVideoConfig();
                Assert.Equal(BSeriesCamera.Width, video.ResolutionWidth);
                Assert.Equal(BSeriesCamera.Height, video.ResolutionHeight);
                cam.Disconnect();
            }
        }

        [Fact]
        public void AVideoSettingWrittenIsReadBackByAFreshCamera()
        {
            using (BSeriesCamera device = new BSeriesCamera())
            {
                IAMCamera cam = Peldatro.CamManager.CamManager.CreateCam(CamType.NORMAL, Address(device));
                cam.Connect();
                IAMVideoOptions video = cam.GetVideoConfig();
                video.FrameRate = 5;
                Assert.Equal(HHERR_CODE.HHERR_SUCCESS, cam.SetVideoConfig(video));
                cam.Disconnect();

                IAMCamera fresh = Peldatro.CamManager.CamManager.CreateCam(CamType.NORMAL, Address(device));
                fresh.Connect();
                Assert.Equal(5, (int)fresh.GetVideoConfig().FrameRate);
                fresh.Disconnect();
            }
        }

        [Fact]
        public void TheTemplateShowsTheDevicesAudioCodec()
        {
            using (BSeriesCamera device = new BSeriesCamera())
            {
                // the blocks a device hands back that the stand-in keeps only once they are set (all off)
                lock (device.Blocks)
                    foreach (var block in new[] { Tuple.Create(Peldatro.BSeries.CamSettings.HHCMD_NET.HHCMD_GET_MAIL, typeof(Peldatro.BSeries.CamSettings.MAIL_CONFIG)),
                        Tuple.Create(Peldatro.BSeries.CamSettings.HHCMD_NET.HHCMD_GET_FTP_CONFIG, typeof(Peldatro.BSeries.CamSettings.FTP_CONFIG)),
                        Tuple.Create(Peldatro.BSeries.CamSettings.HHCMD_NET.HHCMD_GET_UPNP, typeof(Peldatro.BSeries.CamSettings.UPNP_CONFIG)),
                        Tuple.Create(Peldatro.BSeries.CamSettings.HHCMD_NET.HHCMD_GET_EXT_DATA_CONFIG, typeof(Peldatro.BSeries.CamSettings.EXTINFO_CONFIG_NEW)) })
                        device.Blocks[BSeriesCamera.Key((int)block.Item1, 0)] = new byte[System.Runtime.InteropServices.Marshal.SizeOf(block.Item2)];
                IAMCamera cam = Peldatro.CamManager.CamManager.CreateCam(CamType.NORMAL, Address(device));
                cam.Connect();
                // Single also fails the test if the template lacks an AudioFormat item or has more
                // than one.
                SettingsItemDescription codec = cam.GetTemplate().Single(item => item.name == "AudioFormat");
                // the stand-in's sound is G.711 mu-law (type 3)
                Assert.Equal("G711U", codec.values[codec.selvalIndex]);
                cam.Disconnect();
            }
        }

        /// <summary>
        /// The date set falls on a Sunday. With Monday counted as 0, the week byte expected is 6.
        /// The year byte holds only the last two digits of the year.
        /// </summary>
        [Fact]
        public void ASundaySetOnTheDeviceIsTheLastDayOfItsWeek()
        {
            using (BSeriesCamera device = new BSeriesCamera())
            {
                IAMCamera cam = Peldatro.CamManager.CamManager.CreateCam(CamType.NORMAL, Address(device));
                cam.Connect();
                Assert.Equal(HHERR_CODE.HHERR_SUCCESS, cam.SetDateTime(new DateTime(2024, 6, 2, 10, 20, 30)));
                cam.Disconnect();
                byte[] block;
                lock (device.Blocks)
                    block = device.Blocks[BSeriesCamera.Key((int)Peldatro.BSeries.CamSettings.HHCMD_NET.HHNET_SET_DATE, 0)];
                // DVS_DATE: year, month, day, week (Monday 0), hour, minute, second
                Assert.Equal(new byte[] { 24, 6, 2, 6, 10, 20, 30 }, block.Take(7));
            }
        }

        /// <summary>
        /// Runs without a device. With eight channel configs, setting index 4 (the fifth channel)
        /// must keep the value and mark only that index as changed. The other seven stay false.
        /// </summary>
        [Fact]
        public void ASensorConfigOfMoreThanFourChannelsTakesAChangeOfItsFifthChannel()
        {
            var config = new ChannelSensorConfig(new Peldatro.BSeries.CamSettings.SENSOR_CONFIG[8]);
            config.SetChannelConfig(4, new Peldatro.BSeries.CamSettings.SENSOR_CONFIG { AutoClearTime = 30 });
            Assert.Equal(30, config.GetChannelConfig(4).AutoClearTime);
            Assert.Equal(new[] { false, false, false, false, true, false, false, false }, config.ConfigChangedStatus);
        }

        /// <summary>
        /// The handlers are attached before Connect, so any alarm event raised during logon would
        /// be caught as well.
        /// </summary>
        [Fact]
        public void TheDevicesMotionAlarmIsRaisedAndNoAlarmOnConnect()
        {
            using (BSeriesCamera device = new BSeriesCamera())
            {
                IAMCamera cam = Peldatro.CamManager.CamManager.CreateCam(CamType.NORMAL, Address(device));
                var alarms = new System.Collections.Concurrent.ConcurrentQueue<string>();
                cam.MotionDetectorAlarm += (sender, args) => alarms.Enqueue("motion " + args.IsAlarmOn);
                cam.InputAlarm += (sender, args) => alarms.Enqueue("input " + args.IsAlarmOn);
                cam.Connect();
                device.SetAlarm(true, false);

                // Waits up to 50 × 100 ms = 5 s for the first event. The extra 300 ms then gives
                // any unwanted second event, such as an input alarm or an alarm-off, time to
                // arrive before the queue is compared.
                for (int i = 0; i < 50 && alarms.IsEmpty; i++)
                    Thread.Sleep(100);
                Thread.Sleep(300);
                Assert.Equal(new[] { "motion True" }, alarms);
                cam.Disconnect();
            }
        }

        /// <summary>
        /// A rejected password must surface as CameraAuthException rather than a generic connect
        /// failure, and the status must end as errConecting.
        /// </summary>
        [Fact]
        public void AWrongPasswordIsACameraAuthException()
        {
            using (BSeriesCamera device = new BSeriesCamera())
            {
                IAMCamera cam = Peldatro.CamManager.CamManager.CreateCam(CamType.NORMAL, Address(device, "wrong"));
                Assert.Throws<CameraAuthException>(() => cam.Connect());
                Assert.Equal(ConStatus.errConecting, cam.status);
            }
        }

        /// <summary>
        /// Binds port 0 to get a free port from the system, then stops the listener so nothing
        /// accepts there. Connecting to that port must throw CameraConnectParamsInvalidException.
        /// </summary>
        [Fact]
        public void ConnectWithNoDeviceThrowsConnectParamsInvalid()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            ushort closedPort = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            B900Cam cam = new B900Cam(new ConString { ip = "127.0.0.1", port = closedPort, login = "admin", password = "admin" }, null);
            Assert.Throws<CameraConnectParamsInvalidException>(() => cam.Connect());
            Assert.Equal(ConStatus.errConecting, cam.status);
        }

        [Fact]
        public void TheSearchFindsTheDeviceWithItsPorts()
        {
            using (BSeriesCamera device = new BSeriesCamera())
            {
                device.AnswerSearch();
                IAMCamera found = null;
                var ended = new ManualResetEvent(false);
                B900Cam.SearchAllCam(500, (cam, param) => found = cam, null, () => ended.Set(), null);

                Assert.True(ended.WaitOne(5000));
                Assert.Equal(CamType.NORMAL, found.type);
                Assert.Equal("127.0.0.1", found.conString.ip);
                Assert.Equal(device.DataPort, found.conString.port);
                Assert.Equal(device.Web.HttpPort, found.conString.HttpPort);
                Assert.Equal(BSeriesCamera.Model, found.CamModel);
            }
        }

        [Fact]
        public void FirmwareVersionsAreReadFromTheWebPage()
        {
            using (BSeriesCamera device = new BSeriesCamera())
            {
                b900FirmwareVersion kernel, web;
                B900Cam.GetFirmwareVersionByWeb(Address(device), out kernel, out web);
                Assert.Equal(BSeriesCamera.FirmwareVersion, kernel.String);
                Assert.Equal(BSeriesCamera.WebVersion, web.String);
                Assert.Contains("GET /sysinfo.asp HTTP/1.1", device.Web.Received());
            }
        }

        [Fact]
        public void B1710FirmwareTakesTheWebVersionFromTheWebInput()
        {
            using (BSeriesCamera device = new BSeriesCamera())
            {
                device.Web.Pages["/sysinfo.asp"]["document.outcfg_frm.sys_ver.value"] = "'2.1.0.1.10.18';";
                device.Web.Pages["/sysinfo.asp"]["$s(\"page_ver\").value"] = "\"9.9.9\";";
                b900FirmwareVersion kernel, web;
                B900Cam.GetFirmwareVersionByWeb(Address(device), out kernel, out web);
                Assert.Equal("2.1.0.1.10.18", kernel.String);
                Assert.Equal(BSeriesCamera.WebVersion, web.String);
            }
        }

        /// <summary>
        /// With the wrong password the web request is refused, and GetFirmwareVersionByWeb must
        /// throw GetFirmwareHttpException.
        /// </summary>
        [Fact]
        public void RejectedLoginIsAGetFirmwareHttpException()
        {
            using (BSeriesCamera device = new BSeriesCamera())
            {
                b900FirmwareVersion kernel, web;
                Assert.Throws<GetFirmwareHttpException>(() => B900Cam.GetFirmwareVersionByWeb(Address(device, "wrong"), out kernel, out web));
            }
        }

        /// <summary>
        /// The file holds 200000 bytes where byte i is i cast to byte, so it repeats every 256
        /// (index 256 is 0 again). A mismatch in order or length therefore shows in the byte
        /// comparison.
        /// </summary>
        [Fact]
        public void AFirmwareUploadReachesTheDeviceWithItsProgressToTheEnd()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".uoc");
            File.WriteAllBytes(file, Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray());
            using (BSeriesCamera device = new BSeriesCamera())
                try
                {
                    IAMCamera cam = Peldatro.CamManager.CamManager.CreateCam(CamType.NORMAL, Address(device));
                    cam.Connect();
                    var finished = new ManualResetEventSlim();
                    cam.FileUploadFinished += (sender, path, ok) => finished.Set();
                    cam.UpdateFirmware(file);
                    Assert.True(finished.Wait(10000));
                    Assert.Equal(100, cam.GetUploadProgress(file));
                    Assert.Equal(File.ReadAllBytes(file), device.Uploads[(int)Peldatro.BSeries.CamSettings.UPDATE_TYPE.HH_UPDATE_APP]);
                    cam.Disconnect();
                }
                finally
                {
                    File.Delete(file);
                }
        }

        /// <summary>
        /// Same as the connected upload but with no Connect call and a 20000-byte file.
        /// UpdateFirmware itself must log on to deliver the file.
        /// </summary>
        [Fact]
        public void AFirmwareUploadOfACameraNotConnectedLogsOnForItAndReachesTheDevice()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".uoc");
            File.WriteAllBytes(file, Enumerable.Range(0, 20000).Select(i => (byte)i).ToArray());
            using (BSeriesCamera device = new BSeriesCamera())
                try
                {
                    IAMCamera cam = Peldatro.CamManager.CamManager.CreateCam(CamType.NORMAL, Address(device));
                    var finished = new ManualResetEventSlim();
                    cam.FileUploadFinished += (sender, path, ok) => finished.Set();
                    cam.UpdateFirmware(file);
                    Assert.True(finished.Wait(10000));
                    Assert.Equal(File.ReadAllBytes(file), device.Uploads[(int)Peldatro.BSeries.CamSettings.UPDATE_TYPE.HH_UPDATE_APP]);
                }
                finally
                {
                    File.Delete(file);
                }
        }

        /// <summary>
        /// Streams for about 2 s, then asks for frame streams over a span one minute wider on each
        /// side. Exactly one stream must come back.
        /// </summary>
        [Fact]
        public void TheFrameStreamsOfASpanTheDeviceStreamedHoldItsFrames()
        {
            using (BSeriesCamera device = new BSeriesCamera())
            {
                IAMCamera cam = Peldatro.CamManager.CamManager.CreateCam(CamType.NORMAL, Address(device));
                cam.Connect();
                DateTime start = DateTime.Now;
                cam.GetVideoStream();
                Thread.Sleep(2000);
                cam.CloseVideoStream();
                List<Peldatro.RecordFileStream.FrameStream> streams;
                DataTable descriptor;
                Assert.Equal(HHERR_CODE.HHERR_SUCCESS, cam.GetFrameStreams(new TimeSpanBound(start.AddMinutes(-1), DateTime.Now.AddMinutes(1)), out streams, out descriptor, false));
                Peldatro.RecordFileStream.FrameStream stream = Assert.Single(streams);
                stream.Open();
                // the pictures and the sound, 10 a second, each at its time from the record's start (its name's second)
                foreach (var kind in new[] { Peldatro.CameraStream.FrameType.Video, Peldatro.CameraStream.FrameType.Audio })
                {
                    var times = new List<DateTime>();
                    // The same empty frame is refilled by GetFirstFrame and GetNextFrame until
                    // they return false. Each returned frame must match the kind asked for.
                    using (var frame = Peldatro.RecordFileStream.FrameStreamMP6.GetEmptyFrame())
                        for (bool more = stream.GetFirstFrame(frame, kind); more; more = stream.GetNextFrame(frame, kind))
                        {
                            Assert.Equal(kind == Peldatro.CameraStream.FrameType.Video, frame.IsVideo);
                            times.Add(frame.FrameTime);
                            // the first picture, a key frame, decodes (002, as 028's player hands it) at the stream's size
                            if (times.Count == 1 && frame.IsVideo)
                                using (var decoder = new b900Decoder.BSeriesVideoDecoder(frame.VideoEncodeType, frame.Resolution, Peldatro.FFmpegWrapper.FFmpeg52.PixelFormat.PIX_FMT_BGR24))
                                {
                                    int size;
                                    Assert.NotEqual(IntPtr.Zero, decoder.DecodeFrameToPtr(frame.ContentPtr, frame.Frame_Length, true, out size));
                                    // BGR24 takes 3 bytes a pixel, so a decoded picture at the
                                    // stream's size is width × height × 3 bytes.
                                    Assert.Equal(BSeriesCamera.Width * BSeriesCamera.Height * 3, size);
                                }
                        }
                    // About 2 s at 10 frames a second gives some 20 frames. The ranges allow for
                    // start and stop delays, and the final check requires strictly increasing
                    // times.
                    Assert.InRange(times.Count, 10, 30);
                    Assert.InRange(times[0], start.AddSeconds(-1), start.AddSeconds(1));
                    Assert.InRange((times.Last() - times[0]).TotalSeconds, 1, 2.5);
                    Assert.True(times.Zip(times.Skip(1), (earlier, later) => later > earlier).All(later => later));
                }
                stream.Dispose();
                cam.Disconnect();
            }
        }

        /// <summary>
        /// Records with sound into a Dravinia container, then reads the file back. The number of
        /// video frames read must equal the pictures counted while writing, and at least one must
        /// be a P picture.
        /// </summary>
        [Fact]
        public void ADraviniaRecordingWithSoundKeepsItsPPicturesAsVideo()
        {
            string rec = Path.Combine(Path.GetTempPath(), "peldatro-b900-" + Guid.NewGuid().ToString("N"));
            try
            {
                int pictures = 0, written;
                using (BSeriesCamera device = new BSeriesCamera())
                {
                    IAMCamera cam = Peldatro.CamManager.CamManager.CreateCam(CamType.NORMAL, Address(device));
                    cam.Connect();
                    // as the service records a camera with its sound
                    cam.StartAudio();
                    IAMRecorder recorder = cam.GetRecorder();
                    cam.GetVideoStream();
                    WrittenFile file = recorder.OpenFile(rec, "", ContainerFormat.Dravinia);
                    // the pictures from the first key frame on, where the recorder starts the file
                    FrameRecivedHandler write = (sender, data) =>
                    {
                        b900Frame frame = (b900Frame)data;
                        lock (file)
                        {
                            recorder.WriteFrame(file, frame);
                            if (frame.IsVideo && (pictures > 0 || frame.streamFlag == constant.FRAME_FLAG_VI))
                                pictures++;
                        }
                    };
                    cam.FrameRecived += write;
                    // Waits up to 100 × 100 ms = 10 s for 25 counted pictures. The handler is
                    // removed before the file is closed, so no frame arrives at a closed file.
                    for (int i = 0; i < 100 && pictures < 25; i++)
                        Thread.Sleep(100);
                    cam.FrameRecived -= write;
                    lock (file)
                    {
                        recorder.CloseFile(file);
                        written = pictures;
                    }
                    cam.Disconnect();
                }

                // Single requires exactly one Dravinia file anywhere under the recording folder.
                var stream = Peldatro.RecordFileStream.SourceStream.CreateFrameStream(new FileInfo(Directory.GetFiles(rec, "*.dravinia", SearchOption.AllDirectories).Single()), DateTime.Now, true);
                var read = new List<Peldatro.CameraStream.FrameType>();
                var blank = stream.GetFrameBlank();
                for (bool more = stream.GetFirstFrame(blank, Peldatro.CameraStream.FrameType.Video); more; more = stream.GetNextFrame(blank, Peldatro.CameraStream.FrameType.Video))
                    read.Add(blank.Type);
                stream.Dispose();
                Assert.Equal(written, read.Count);
                Assert.Contains(Peldatro.CameraStream.FrameType.P, read);
            }
            finally
            {
                try { Directory.Delete(rec, true); } catch { }
            }
        }

        /// <summary>
        /// Every frame is relabelled H.264 before it is written to an AVI file opened before the
        /// first frame. The file must then contain the key frame's parameter set bytes.
        /// </summary>
        [Fact]
        public void AnAviRecordingOfAStreamWrittenAsItComesKeepsItsH264Pictures()
        {
            string rec = Path.Combine(Path.GetTempPath(), "peldatro-b900-" + Guid.NewGuid().ToString("N"));
            try
            {
                int pictures = 0;
                using (BSeriesCamera device = new BSeriesCamera())
                {
                    IAMCamera cam = Peldatro.CamManager.CamManager.CreateCam(CamType.NORMAL, Address(device));
                    cam.Connect();
                    IAMRecorder recorder = cam.GetRecorder();
                    cam.GetVideoStream();
                    // the stand-in's channel says MPEG-4, so the file's stream is set up for coded pictures; these come as H.264, as on a channel from 4 on
                    WrittenFile file = recorder.OpenFile(rec, "", ContainerFormat.AVI);
                    FrameRecivedHandler write = (sender, data) =>
                    {
                        b900Frame frame = (b900Frame)data;
                        frame.videoType = ENCODE_VIDEO_TYPE.NET_DVR_ENCODE_VIDEO_H264;
                        lock (file)
                        {
                            recorder.WriteFrame(file, frame);
                            if (frame.IsVideo)
                                pictures++;
                        }
                    };
                    cam.FrameRecived += write;
                    for (int i = 0; i < 100 && pictures < 25; i++)
                        Thread.Sleep(100);
                    cam.FrameRecived -= write;
                    lock (file)
                        recorder.CloseFile(file);
                    cam.Disconnect();
                }

                // Code page 28591 (ISO-8859-1) maps each byte to one char of the same value. So a
                // byte sequence can be found with string Contains.
                string avi = System.Text.Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(Directory.GetFiles(rec, "*.avi", SearchOption.AllDirectories).Single()));
                // the key frame's sequence parameter set
                Assert.Contains("\u0000\u0000\u0000\u0001\u0067\u0064\u0000\u0032", avi);
            }
            finally
            {
                try { Directory.Delete(rec, true); } catch { }
            }
        }

        [Fact]
        public void TalkReachesTheDeviceUntilItIsStopped()
        {
            using (BSeriesCamera device = new BSeriesCamera())
            {
                IAMCamera cam = Peldatro.CamManager.CamManager.CreateCam(CamType.NORMAL, Address(device));
                cam.Connect();
                Assert.Equal(0, cam.StartOutAudio());
                Thread.Sleep(500);
                cam.StopOutAudio();
                long heard = device.TalkBytes;
                Thread.Sleep(300);
                Assert.True(heard > 0);
                Assert.Equal(heard, device.TalkBytes);
                cam.Disconnect();
            }
        }

        /// <summary>
        /// Polls up to 20 × 100 ms = 2 s for the PAN_CTRL block. The block is then checked at
        /// offsets 3 and 4.
        /// </summary>
        [Fact]
        public void APresetMoveOfAFreshCameraReachesTheDeviceAtOnce()
        {
            using (BSeriesCamera device = new BSeriesCamera())
            {
                IAMCamera cam = Peldatro.CamManager.CamManager.CreateCam(CamType.NORMAL, Address(device));
                cam.Connect();
                cam.ptzCtrl.GoToPreset(3);
                byte[] block = null;
                for (int i = 0; i < 20 && block == null; i++)
                {
                    Thread.Sleep(100);
                    lock (device.Blocks)
                        device.Blocks.TryGetValue(BSeriesCamera.Key((int)Peldatro.BSeries.CamSettings.HHCMD_NET.HHNET_GET_SET_PAN_CTRL, 0), out block);
                }
                cam.Disconnect();
                // PAN_CTRL: PanCmd 20 (go to preset), Data1 the preset
                Assert.Equal(new byte[] { 20, 3 }, block.Skip(3).Take(2));
            }
        }

        [Fact]
        public void APresetMoveWaitingForItsTurnStillMovesToThePresetAfterADirectionCommand()
        {
            using (BSeriesCamera device = new BSeriesCamera())
            {
                IAMCamera cam = Peldatro.CamManager.CamManager.CreateCam(CamType.NORMAL, Address(device));
                cam.Connect();
                var key = BSeriesCamera.Key((int)Peldatro.BSeries.CamSettings.HHCMD_NET.HHNET_GET_SET_PAN_CTRL, 0);
                // Returns bytes 3 and 4 of the latest PAN_CTRL block, or null before any has
                // arrived.
                Func<byte[]> sent = () => { byte[] b; lock (device.Blocks) device.Blocks.TryGetValue(key, out b); return b == null ? null : b.Skip(3).Take(2).ToArray(); };
                cam.ptzCtrl.GoToPreset(3);
                for (int i = 0; i < 20 && sent() == null; i++)
                    Thread.Sleep(100);
                // the second preset waits 2.5 s after the first, and a move up comes meanwhile
                cam.ptzCtrl.GoToPreset(5);
                Thread.Sleep(300);
                cam.ptzCtrl.Up(10);
                // Polls up to 5 s for the second preset to be the latest PAN_CTRL command sent.
                // This covers its delayed turn after the intervening move up.
                for (int i = 0; i < 50 && !new byte[] { 20, 5 }.SequenceEqual(sent()); i++)
                    Thread.Sleep(100);
                cam.Disconnect();
                // PAN_CTRL: PanCmd 20 (go to preset), Data1 the preset
                Assert.Equal(new byte[] { 20, 5 }, sent());
            }
        }

        /// <summary>
        /// The digital output port's baud rate is changed to 4800, saved, and must be read back
        /// unchanged from a fresh GetPTZProtocolConfig.
        /// </summary>
        [Fact]
        public void APTZProtocolConfigSavedReachesTheDeviceWithItsDigitalOutputPort()
        {
            using (BSeriesCamera device = new BSeriesCamera())
            {
                IAMCamera cam = Peldatro.CamManager.CamManager.CreateCam(CamType.NORMAL, Address(device));
                cam.Connect();
                PTZProtocolConfig config = cam.GetPTZProtocolConfig();
                config.PortConfigurationList.Single(p => p.Type == PortType.DO).BaudRate = 4800;
                Assert.Equal(HHERR_CODE.HHERR_SUCCESS, cam.SetPTZProtocolConfig(config));
                Assert.Equal(4800, cam.GetPTZProtocolConfig().PortConfigurationList.Single(p => p.Type == PortType.DO).BaudRate);
                cam.Disconnect();
            }
        }

        /// <summary>
        /// Record.Exception swallows whatever RebootCam throws. The status is polled for up to 5 s
        /// while it reads Reboot and must end as Disconnected, the status it had before.
        /// </summary>
        [Fact]
        public void RebootOfACameraThatIsNotConnectedGivesItsStatusBackAfterTheInterval()
        {
            using (BSeriesCamera device = new BSeriesCamera())
            {
                IAMCamera cam = Peldatro.CamManager.CamManager.CreateCam(CamType.NORMAL, Address(device));
                Assert.Equal(ConStatus.Disconnected, cam.status);
                // the restart command needs a logon and may fail; the wait for the reboot starts anyway
                Record.Exception(() => cam.RebootCam(TimeSpan.FromMilliseconds(200)));
                DateTime end = DateTime.Now.AddSeconds(5);
                while (cam.status == ConStatus.Reboot && DateTime.Now < end)
                    Thread.Sleep(50);
                Assert.Equal(ConStatus.Disconnected, cam.status);
            }
        }
    }
}
