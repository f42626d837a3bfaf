/*
 * Exercises the BS-series camera client against a Device on the loopback interface that serves its
 * CGI pages and RTSP stream. Each test builds the camera through Create, connects where the case
 * needs it, and checks values both through the camera and in the device's Pages. Several tests
 * make a second, fresh camera to show a setting was stored on the device rather than only held in
 * the client. Dialog tests find controls by name and click them. The last two tests parse a reply
 * built by Device.SearchReply and run the asynchronous multicast search on a wired interface of
 * the host.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using BSSeriesDevice;
using Peldatro.BSSeries;
using Peldatro.CameraStream;
using Peldatro.MotionDetection;
using StandIns;
using VideoSource;
using Xunit;
using BSCamera = Peldatro.BSSeries.Camera;
using BSDeviceInfo = Peldatro.BSSeries.DeviceInfo;

namespace Peldatro.Tests
{
    public class BSSeriesTests
    {
        /// <summary>
        /// Port and HttpPort both take the device's HTTP port, with channel 0 and profile key "0".
        /// No RTSP port is set here, so the stream test sets StreamInfo.RtspPort after Connect.
        /// </summary>
        private static ConString Address(Device device, string password = "admin")
        {
            return new ConString { ip = "127.0.0.1", port = (ushort)device.HttpPort, HttpPort = (ushort)device.HttpPort, login = "admin", password = password, channel = 0, ProfileKey = "0" };
        }

        /// <summary>As CamManager.CreateCam makes it for CamType.BS_SERIES.</summary>
        private static BSCamera Create(ConString address)
        {
            // The camera gets a null device info and its address afterwards through conString;
            // Connect is then called with that same conString.
            var camera = new BSCamera(null);
            camera.conString = address;
            return camera;
        }

        [Fact]
        public void ConnectReadsModelAndSettingsAndLiveVideoComesOverRtsp()
        {
            using (var device = new Device())
            {
                BSCamera camera = Create(Address(device));
                try
                {
                    // Connect returns OPERATION_COMPLETED. Model BS1114, one channel, 704x576
                    // H.264 video and the firmware string are then read from the device's pages.
                    Assert.Equal(HHERR_CODE.OPERATION_COMPLETED, camera.Connect(camera.conString));
                    Assert.Equal(ConStatus.Connected, camera.status);
                    Assert.Equal("BS1114", camera.CamModel);
                    Assert.Equal(1u, camera.ChannelNum);
                    var video = (BSSeriesVideoOptions)camera.GetVideoConfig();
                    Assert.Equal("704x576", video.ResolutionRepresentation);
                    Assert.Equal(StreamFormat.H264, video.VideoFormat);
                    Assert.Equal("V2.3.1 build 120510", camera.GetSysConfig().SysVer);

                    StreamFrame frame = null;
                    var arrived = new ManualResetEvent(false);
                    // Only the first video frame is kept, and it is cloned so the assertions below
                    // examine a copy after the handler returns; arrived wakes the test, which
                    // waits up to 15 s.
                    camera.FrameRecived += (sender, data) =>
                    {
                        var f = data as StreamFrame;
                        if (f != null && f.IsVideo && frame == null) { frame = (StreamFrame)f.Clone(); arrived.Set(); }
                    };
                    camera.StreamInfo.RtspPort = device.RtspPort; // the device's 554 is this stand-in's port
                    Assert.Equal(HHERR_CODE.OPERATION_COMPLETED, camera.GetVideoStream());
                    Assert.True(arrived.WaitOne(15000));
                    // the first frame is the key frame, with the SPS and PPS of the description before it
                    Assert.Equal(FrameType.Video_I, frame.Type);
                    Assert.Equal(new byte[] { 0, 0, 0, 1, 0x67, 0x4D }, frame.Content.Take(6));
                    Assert.Contains("00-00-00-01-65-88", BitConverter.ToString(frame.Content, 0, frame.Length));
                    // The DESCRIBE request must go to the device's RTSP port at path av0_0.
                    Assert.Contains(device.Received(), r => r.StartsWith("DESCRIBE rtsp://127.0.0.1:" + device.RtspPort + "/av0_0 "));
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void ImageSettingWrittenToTheDeviceIsReadBack()
        {
            using (var device = new Device())
            {
                BSCamera camera = Create(Address(device));
                try
                {
                    camera.Connect(camera.conString);
                    var image = (BSImageOptions)camera.GetImageOptions();
                    Assert.Equal(128, image.Brightness);
                    Assert.Equal(7, image.Sharpness);

                    image.Brightness = 90;
                    Assert.Equal(HHERR_CODE.OPERATION_COMPLETED, camera.SetImageOptions(image));

                    // Brightness is stored in the device's videoparameter_cgi page under
                    // Lightness; the device keeps 90 there and a second read returns 90.
                    Assert.Equal("90", device.Pages["videoparameter_cgi"]["Lightness"]);
                    Assert.Equal(90, ((BSImageOptions)camera.GetImageOptions()).Brightness);
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void ACameraFromTheServiceAsksItsUserLevelAndReadsItsSettings()
        {
            using (var device = new Device())
            {
                // as the client's settings form has it: not connected here, its security level not carried over
                BSCamera camera = Create(Address(device));
                // GetSysConfig works without Connect, reading the firmware version from the
                // device.
                Assert.Equal("V2.3.1 build 120510", camera.GetSysConfig().SysVer);
            }
        }

        [Fact]
        public void DeviceNameWrittenIsReadBackByAFreshCamera()
        {
            using (var device = new Device())
            {
                BSCamera camera = Create(Address(device));
                try
                {
                    camera.Connect(camera.conString);
                    // The options are edited on a clone and then written with SetSysConfig.
                    var options = (IAMSysOptions)camera.GetSysConfig().Clone();
                    options.SysName = "Hall";
                    Assert.Equal(HHERR_CODE.OPERATION_COMPLETED, camera.SetSysConfig(options));
                }
                finally
                {
                    camera.Disconnect();
                }
                // A new camera that never connects reads the name back, so the name was stored on
                // the device.
                Assert.Equal("Hall", Create(Address(device)).GetSysConfig().SysName);
            }
        }

        // The motion dialog (018 MotionDetectorSetting) shows what GetMotionDetectorConfigList reads (the device's motion
        // switch is on) and saves its list with SetMotionDetectorConfigList: the sensitivity and zones written are what a fresh camera reads.
        [Fact]
        public void MotionDetectorConfigWrittenIsReadBackByAFreshCamera()
        {
            using (var device = new Device())
            {
                BSCamera camera = Create(Address(device));
                try
                {
                    camera.Connect(camera.conString);
                    var config = camera.GetMotionDetectorConfigList().Single();
                    Assert.True(config.IsDetectorOn);
                    // The existing area gets sensitivity 60, and a second area is added at 400,300
                    // with size 160x120 and the same sensitivity.
                    config.MonitoredAreas[0].Sensitivity = 60;
                    config.MonitoredAreas.Add(new MonitoredArea { Bounds = new Rectangle(400, 300, 160, 120), IsEnabled = true, Sensitivity = 60 });
                    camera.SetMotionDetectorConfigList(new List<MotionDetectorConfig> { config });
                }
                finally
                {
                    camera.Disconnect();
                }
                BSCamera fresh = Create(Address(device));
                try
                {
                    fresh.Connect(fresh.conString);
                    var read = fresh.GetMotionDetectorConfigList().Single();
                    Assert.True(read.IsDetectorOn);
                    // The fresh camera must return the device's original area at 64,48 with size
                    // 256x192, followed by the added one, both at sensitivity 60.
                    Assert.Equal(new[] { new Rectangle(64, 48, 256, 192), new Rectangle(400, 300, 160, 120) }, read.MonitoredAreas.Select(a => a.Bounds));
                    Assert.All(read.MonitoredAreas, a => Assert.Equal(60, a.Sensitivity));
                }
                finally
                {
                    fresh.Disconnect();
                }
            }
        }

        // The video dialog edits the current profile's options as its controls change; Cancel puts the camera's back
        [Fact]
        public void VideoDialogCancelledLeavesTheCameraWithTheDeviceSettings()
        {
            using (var device = new Device())
            {
                BSCamera camera = Create(Address(device));
                try
                {
                    camera.Connect(camera.conString);
                    using (var dialog = new VideoSetForm_BS(camera))
                    {
                        dialog.Show();
                        ((System.Windows.Forms.NumericUpDown)dialog.Controls.Find("numFrameRate", true)[0]).Value = 12;
                        ((System.Windows.Forms.Button)dialog.Controls.Find("btCancel", true)[0]).PerformClick();
                    }
                    Assert.Equal(25f, camera.GetVideoConfig().FrameRate);
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        // The defaults button, then OK: the dialog's options are what ConfigureVideo sets on the camera
        [Fact]
        public void VideoDialogDefaultsGiveTheProfilesDefaultResolution()
        {
            using (var device = new Device())
            {
                // The device's first resolution is changed to 352*288, with an asterisk as the
                // device's page writes it. The defaults button must still give 704x576.
                device.Pages["videocoding_cgi"]["Resolution1"] = "352*288";
                BSCamera camera = Create(Address(device));
                try
                {
                    camera.Connect(camera.conString);
                    using (var dialog = new VideoSetForm_BS(camera))
                    {
                        dialog.Show();
                        ((System.Windows.Forms.Button)dialog.Controls.Find("btDefaultVideoSettings", true)[0]).PerformClick();
                        Assert.Equal("704x576", dialog.videoOptions.ResolutionRepresentation);
                    }
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        // As the client opens it: its camera is not connected, so there are no settings to edit
        [Fact]
        public void ImageDialogOfACameraNotConnectedTakesNoInput()
        {
            using (var device = new Device())
            using (var dialog = new ImageSettingsForm_BS(Create(Address(device))))
            {
                dialog.Show();
                // With no connection, the brightness slider and OK button stay disabled.
                Assert.False(dialog.Controls.Find("trackBrightness", true)[0].Enabled);
                Assert.False(dialog.Controls.Find("btOk", true)[0].Enabled);
            }
        }

        [Fact]
        public void WrongPasswordFailsTheConnectWithAnAuthenticationError()
        {
            using (var device = new Device())
            {
                BSCamera camera = Create(Address(device, "wrong"));
                // The failure may arrive wrapped, so the inner-exception chain is walked until a
                // CameraAuthException is found; the status must not be Connected.
                Exception e = Assert.ThrowsAny<Exception>(() => camera.Connect(camera.conString));
                while (e != null && !(e is Peldatro.Camera.CameraAuthException))
                    e = e.InnerException;
                Assert.NotNull(e);
                Assert.NotEqual(ConStatus.Connected, camera.status);
            }
        }

        [Fact]
        public void SearchReplyGivesTheDeviceAndShortRepliesArePadded()
        {
            byte[] mac = { 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E };
            // The reply carries port 8080, four channels, name BS-1114, model 1114, the MAC,
            // netmask, gateway and DNS.
            byte[] reply = Device.SearchReply(8080, 4, "BS-1114", 1114, mac, IPAddress.Parse("255.255.255.0"), IPAddress.Parse("10.1.2.254"), IPAddress.Parse("10.1.2.53"));

            var info = new BSDeviceInfo("127.0.0.1", reply);
            // The IP address comes from the sender argument, not the reply. The model number is
            // given back as the string 1114, and the MAC as twelve upper-case hex digits without
            // separators.
            Assert.Equal("127.0.0.1", info.IPAddress);
            Assert.Equal(8080, info.Port);
            Assert.Equal(4, info.ChannelCount);
            Assert.Equal("BS-1114", info.DeviceName);
            Assert.Equal("1114", info.ModelName);
            Assert.Equal("001A2B3C4D5E", info.MACAddress);
            Assert.Equal("255.255.255.0", info.Netmask);
            Assert.Equal("10.1.2.254", info.Gateway);
            Assert.Equal("10.1.2.53", info.DNSAddress);

            // each channel of a found device becomes a camera at its web port
            var camera = new BSCamera(info, 3);
            // Channel 3 of the four is carried in the connection string, and the device's MAC is
            // kept as bytes.
            Assert.Equal(8080, camera.conString.port);
            Assert.Equal(3u, camera.conString.channel);
            Assert.Equal(4u, camera.ChannelNum);
            Assert.Equal(mac, camera.MacAddress);

            // A reply cut to 30 bytes still yields the port and channel count, while the absent
            // MAC reads as twelve zeros and the absent name as empty.
            var shortInfo = new BSDeviceInfo("127.0.0.1", reply.Take(30).ToArray());
            Assert.Equal(8080, shortInfo.Port);
            Assert.Equal(4, shortInfo.ChannelCount);
            Assert.Equal("000000000000", shortInfo.MACAddress);
            Assert.Equal("", shortInfo.DeviceName);
        }

        [Fact]
        public void AsyncSearchRaisesAFoundDeviceOnceAndBeforeTheEnd()
        {
            // the search goes out on wired interfaces only: a device answers on the first one from its address
            IPAddress host = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType == NetworkInterfaceType.Ethernet && n.SupportsMulticast)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address).First(a => a.AddressFamily == AddressFamily.InterNetwork);
            // group joins the multicast search group on the chosen interface. It binds the search
            // send port with ReuseAddress, so other sockets on this host can share that port.
            // answerer sends replies from the same host address.
            using (var group = new UdpClient())
            using (var answerer = new UdpClient(new IPEndPoint(host, 0)))
            {
                group.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                group.Client.Bind(new IPEndPoint(IPAddress.Any, Constants.multiSearchSendPort));
                group.JoinMulticastGroup(IPAddress.Parse(Constants.multiSearchAddress), host);
                byte[] mac = { 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5F };
                // Each datagram carrying the search text is answered with the built reply, sent
                // back to its sender.
                DeviceServer.AnswerDatagrams(group, Constants.multiSearchSendText, answerer, from => from,
                    () => Device.SearchReply(8080, 1, "BS-1114", 1114, mac, IPAddress.Parse("255.255.255.0"), host, host));

                var raised = new List<string>();
                var ended = new ManualResetEvent(false);
                // The finder is limited to the chosen host address; each found device is recorded
                // by MAC, and the end callback records "end".
                var finder = new DeviceFinder { HostAddress = new[] { host } };
                finder.CameraAdded += info => { lock (raised) raised.Add(info.MACAddress); };
                finder.AsyncFind(1000, () => { lock (raised) raised.Add("end"); ended.Set(); });

                // The search runs for 1000 ms. After the end the test waits another 500 ms, so a
                // late duplicate raise would still be caught, then requires exactly one device
                // followed by the end.
                Assert.True(ended.WaitOne(10000));
                Thread.Sleep(500);
                lock (raised)
                    Assert.Equal(new[] { "001A2B3C4D5F", "end" }, raised);
            }
        }
    }
}
