/*
 * Each test starts a loopback NSeriesDevice with login admin and password pw, often edits its
 * Params dictionary before a camera connects, connects an NSeries.Camera through Address, and then
 * checks what the camera reads back or which requests the device logged in Requests. Connected
 * cameras are disconnected in finally blocks, inside the using that disposes the device. Where the
 * effect of a camera call is checked on the device, the test polls the device's params or request
 * log in 100 ms steps up to a fixed limit. Internal types and the remoting path are reached
 * through reflection and BinaryFormatter.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Peldatro.Camera;
using Peldatro.NSeries;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    /// <summary>
    /// An N-series camera against the loopback stand-in of the device (stubs/NSeriesDevice):
    /// param CGI over HTTP and an H.264 RTSP stream, both on 127.0.0.1.
    /// </summary>
    public class NSeriesTests
    {
        /// <summary>
        /// The device's HTTP port serves both as the connection port and as HttpPort, and the RTSP
        /// port is the device's own. The profile key is fixed to "0". The password defaults to
        /// "pw", the one the device starts with, so tests pass another only to make the login fail
        /// or to use a changed password.
        /// </summary>
        private static ConString Address(NSeriesDevice.NSeriesDevice device, string password = "pw")
        {
            return new ConString { ip = "127.0.0.1", port = (ushort)device.HttpPort, HttpPort = (ushort)device.HttpPort, RtspPort = (ushort)device.RtspPort, login = "admin", password = password, ProfileKey = "0" };
        }

        [Fact]
        public void ConnectReadsModelAndSettingsAndLiveVideoDeliversFrames()
        {
            using (var device = new NSeriesDevice.NSeriesDevice("admin", "pw"))
            {
                var camera = new NSeries.Camera();
                camera.Connect(Address(device));
                try
                {
                    Assert.Equal("N1000", camera.CamModel);
                    var video = (NSeriesVideoOptions)camera.GetVideoConfig();
                    Assert.Equal("640x480", video.ResolutionRepresentation);
                    Assert.Equal(device.RtspPort, video.RtspPort);
                    Assert.Equal("1.2.3", camera.GetSysConfig().SysVer);

                    // Frames are counted with Interlocked, so the count stays exact if
                    // FrameRecived is raised on a thread other than the test's.
                    int frames = 0;
                    camera.FrameRecived += (sender, frame) => Interlocked.Increment(ref frames);
                    camera.GetVideoStream();
                    // The wait is bounded at 100 steps of 100 ms, about 10 s, for the first frame.
                    for (int i = 0; i < 100 && frames == 0; i++)
                        Thread.Sleep(100);
                    Assert.True(frames > 0);
                    Assert.Equal(StreamFormat.H264, ((NSeriesVideoOptions)camera.GetVideoConfig()).VideoFormat);
                    // A PLAY request to the loopback address at the device's RTSP port shows that
                    // the frames came over the RTSP stream.
                    Assert.Contains(device.Requests, r => r.StartsWith("PLAY rtsp://127.0.0.1:" + device.RtspPort + "/"));
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void ImageSettingsChangedAsTheDialogDoesAreKeptOnSaveAndPutBackOnRollBack()
        {
            using (var device = new NSeriesDevice.NSeriesDevice("admin", "pw"))
            {
                // Polls the device's brightness up to 50 times at 100 ms, about 5 s, and then
                // returns whatever the device holds. On a timeout, the assertion therefore reports
                // the last value seen instead of just failing.
                Func<string, string> reaches = value =>
                {
                    for (int i = 0; i < 50 && device.Params["root.ImageSource.I0.Sensor.Brightness"] != value; i++)
                        Thread.Sleep(100);
                    return device.Params["root.ImageSource.I0.Sensor.Brightness"];
                };
                var camera = new NSeries.Camera();
                camera.Connect(Address(device));
                try
                {
                    // ImageSettingsForm: the options it gets, a moved slider, its timer's set, OK's save
                    var image = camera.GetImageOptions();
                    // The device starts with brightness 50, so a read of 70 later can only come
                    // from the test's own set.
                    Assert.Equal(50, image.Brightness);
                    image.Brightness = 70;
                    Assert.Equal(HHERR_CODE.SUCCESS, camera.SetImageOptions(image));
                    Assert.Equal("70", reaches("70"));
                    Assert.Equal(HHERR_CODE.SUCCESS, camera.SaveImageOptions());
                    // A second camera reads the saved value from the device over its own
                    // connection. This shows that SaveImageOptions stored 70, not just that the
                    // first camera remembers it.
                    var fresh = new NSeries.Camera();
                    fresh.Connect(Address(device));
                    try { Assert.Equal(70, fresh.GetImageOptions().Brightness); }
                    finally { fresh.Disconnect(); }

                    // Cancel: the value moved while the dialog was open goes back
                    image = camera.GetImageOptions();
                    image.Brightness = 30;
                    Assert.Equal(HHERR_CODE.SUCCESS, camera.SetImageOptions(image));
                    Assert.Equal("30", reaches("30"));
                    // Rollback restores 70, the last saved value, rather than the 50 the device
                    // started with.
                    Assert.Equal(HHERR_CODE.SUCCESS, camera.RollBackImageOptions());
                    Assert.Equal("70", reaches("70"));
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        // VideoSetForm's quality (MJPEG under VBR) is the compression level that SetVideoConfig writes and a fresh camera reads
        [Fact]
        public void VideoQualitySavedIsReadBackByAFreshCamera()
        {
            using (var device = new NSeriesDevice.NSeriesDevice("admin", "pw"))
            {
                var camera = new NSeries.Camera();
                camera.Connect(Address(device));
                try
                {
                    var video = (NSeriesVideoOptions)camera.GetVideoConfig();
                    video.CompressionLevel = 75;
                    camera.SetVideoConfig(video);
                }
                finally { camera.Disconnect(); }
                var fresh = new NSeries.Camera();
                fresh.Connect(Address(device));
                try { Assert.Equal(75u, ((NSeriesVideoOptions)fresh.GetVideoConfig()).CompressionLevel); }
                finally { fresh.Disconnect(); }
            }
        }

        [Fact]
        public void ARecordFileOpensAfterAReconfigurationThatReconnects()
        {
            // A GUID in the file name keeps parallel or repeated runs from sharing one file. The
            // finally block deletes the file whether or not the checks pass.
            string file = Path.Combine(Path.GetTempPath(), "030_rec_" + Guid.NewGuid().ToString("N") + ".avi");
            using (var device = new NSeriesDevice.NSeriesDevice("admin", "pw"))
            {
                var camera = new NSeries.Camera();
                camera.Connect(Address(device));
                try
                {
                    // the record task takes its recorder before the camera is reconfigured
                    var recorder = new NSeries.Recorder(camera);
                    var video = (NSeriesVideoOptions)camera.GetVideoConfig();
                    video.ResolutionRepresentation = "320x240";
                    camera.SetVideoConfig(video);
                    // The resolution change leaves the camera flagged for reconnection. OpenFile
                    // is then checked on a recorder made before that change.
                    Assert.True(camera.NeedReconnect);

                    WrittenFile target = recorder.OpenFile(file, ContainerFormat.Avi);
                    Assert.NotNull(target.file);
                    recorder.CloseFile(target);
                }
                finally
                {
                    camera.Disconnect();
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public void ACameraFromTheServiceListsTheProfilesOfItsDevice()
        {
            using (var device = new NSeriesDevice.NSeriesDevice("admin", "pw"))
            {
                // a camera the service has not connected, as remoting carries it to the client
                var stream = new MemoryStream();
                // The camera is given only an address and is never connected. It then goes through
                // a serialize and deserialize round trip, and the copy is what the assertion
                // inspects.
                new BinaryFormatter().Serialize(stream, new NSeries.Camera { conString = Address(device) });
                stream.Position = 0;
                var received = (NSeries.Camera)new BinaryFormatter().Deserialize(stream);

                // The copy lists exactly one profile, keyed "0".
                Assert.Equal(new[] { "0" }, received.AvailableProfiles.Select(p => p.ProfileKey));
            }
        }

        [Fact]
        public void UnknownModelFailsTheConnect()
        {
            using (var device = new NSeriesDevice.NSeriesDevice("admin", "pw"))
            {
                // "9999" is a product number the driver has no model for. Connect wraps the
                // resulting UnknownManufacturerException in a CameraConnectionException.
                device.Params["root.General.Brand.ProdNbr"] = "9999";
                var e = Assert.Throws<CameraConnectionException>(() => new NSeries.Camera().Connect(Address(device)));
                Assert.IsType<UnknownManufacturerException>(e.InnerException);
            }
        }

        [Fact]
        public void WrongPasswordIsReportedAsInvalidConnectParameters()
        {
            using (var device = new NSeriesDevice.NSeriesDevice("admin", "pw"))
            {
                // With the wrong password "bad", Connect fails with
                // CameraConnectParamsInvalidException rather than the general connection
                // exception.
                Assert.Throws<CameraConnectParamsInvalidException>(() => new NSeries.Camera().Connect(Address(device, "bad")));
                // Every user level is tried before the login counts as wrong.
                Assert.Contains(device.Requests, r => r.StartsWith("GET /cgi-bin/operator/param?action=list"));
                Assert.Contains(device.Requests, r => r.StartsWith("GET /cgi-bin/view/param?action=list"));
            }
        }

        [Fact]
        public void PresetsReachAPtzCameraOnItsPort()
        {
            using (var device = new NSeriesDevice.NSeriesDevice("admin", "pw"))
            {
                // a PTZ camera: the driver makes its controller when the PTZ group has speeds
                device.Params["root.PTZ.Speed.PanSpeed"] = "1";
                var camera = new NSeries.Camera();
                camera.Connect(Address(device));
                try
                {
                    // ptzCtrl is present here only because of the PanSpeed param set above.
                    IAMPTZ ptz = camera.ptzCtrl;
                    // FixedPreset(2) stores a preset named Preset_2, and GoToPreset(2) recalls it
                    // under the same name.
                    Assert.Equal(HHERR_CODE.HHERR_SUCCESS, ptz.FixedPreset(2));
                    Assert.Equal(HHERR_CODE.HHERR_SUCCESS, ptz.GoToPreset(2));
                    // The space after Preset_2 in the prefix ends the request target. A request
                    // for Preset_20 therefore would not match.
                    Assert.Contains(device.Requests, r => r.StartsWith("GET /cgi-bin/operator/ptzconfig?setserverpresetname=Preset_2 "));
                    Assert.Contains(device.Requests, r => r.StartsWith("GET /cgi-bin/operator/ptzset?gotoserverpresetname=Preset_2 "));
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void PanningLeftOrRightSendsThePanSpeed()
        {
            using (var device = new NSeriesDevice.NSeriesDevice("admin", "pw"))
            {
                // Both speeds are set, so the device takes tilt as well. The check below shows
                // that pan moves alone send no tiltSpeed.
                device.Params["root.PTZ.Speed.PanSpeed"] = "1";
                device.Params["root.PTZ.Speed.TiltSpeed"] = "1";
                var camera = new NSeries.Camera();
                camera.Connect(Address(device));
                try
                {
                    IAMPTZ ptz = camera.ptzCtrl;
                    // Left(3) and Right(5) each send their own speed as panSpeed, which gives the
                    // two requests checked below.
                    ptz.Left(3);
                    ptz.Right(5);
                    ptz.StopRight();
                    // Waits up to 50 × 100 ms, about 5 s, for the stop request StopRight leads to,
                    // before the request log is checked.
                    for (int i = 0; i < 50 && !device.Requests.Any(r => r.Contains("move=stop")); i++)
                        Thread.Sleep(100);
                    Assert.Contains(device.Requests, r => r.StartsWith("GET /cgi-bin/operator/ptzset?panSpeed=3 "));
                    Assert.Contains(device.Requests, r => r.StartsWith("GET /cgi-bin/operator/ptzset?panSpeed=5 "));
                    Assert.DoesNotContain(device.Requests, r => r.Contains("tiltSpeed="));
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void ACameraReachedOverItsWirelessInterfaceTakesItsWirelessMac()
        {
            using (var device = new NSeriesDevice.NSeriesDevice("admin", "pw"))
            {
                device.Params["root.General.Network.eth0.IPAddress"] = "192.0.2.10";
                device.Params["root.General.Network.Wireless.IPAddress"] = "127.0.0.1";
                device.Params["root.General.Network.Wireless.MACAddress"] = "00:11:22:33:44:66";
                var camera = new NSeries.Camera();
                camera.Connect(Address(device));
                try
                {
                    var wireless = new byte[] { 0x00, 0x11, 0x22, 0x33, 0x44, 0x66 };
                    Assert.Equal(wireless, camera.MacAddress);
                    Assert.Equal(wireless, camera.NetworkSettings.MACAddress);
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void TemplateOfAWirelessCameraSelectsItsWpaSettings()
        {
            using (var device = new NSeriesDevice.NSeriesDevice("admin", "pw"))
            {
                // Product number 13100 maps to the marketing name N13100W in the theory at the end
                // of this class.
                device.Params["root.General.Brand.ProdNbr"] = "13100";
                // Each "key=value" string is split at its first '=' into a param under
                // root.General.Network.Wireless. For example, "W0.SSID=home" sets
                // root.General.Network.Wireless.W0.SSID to "home", and "DNSServer2=" sets an empty
                // string.
                foreach (string line in new[] { "Enabled=yes", "BootProto=none", "IPAddress=192.0.2.10", "SubnetMask=255.255.255.0", "DefaultRouter=192.0.2.1",
                    "DNSServer1=192.0.2.1", "DNSServer2=", "MACAddress=00:11:22:33:44:66", "ActiveSettingIndex=0", "W0.SSID=home", "W0.NetType=Managed",
                    "W0.Authentication=WPA-PSK", "W0.WpaDataEncrypt=AES", "W0.WpaGenMethod=Hex", "W0.WpaPhrase=", "W0.WpaKey=00112233445566778899",
                    "W0.WepDataEncrypt=NoSecurity", "W0.WepKeyLength=64bit", "W0.WepGenMethod=Hex", "W0.WepActiveKey=0", "W0.WepPassphrase=",
                    "W0.WepKey0=", "W0.WepKey1=", "W0.WepKey2=", "W0.WepKey3=" })
                    device.Params["root.General.Network.Wireless." + line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                var camera = new NSeries.Camera();
                camera.Connect(Address(device));
                try
                {
                    var template = camera.GetTemplate();
                    Assert.Equal(1, template.Single(i => i.name == "WF_WPAEncr").selvalIndex); // AES
                    Assert.Equal(1, template.Single(i => i.name == "WF_WPAMethod").selvalIndex); // Hex
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void NotificationMessageWithAnAmpersandIsSentWhole()
        {
            using (var device = new NSeriesDevice.NSeriesDevice("admin", "pw"))
            {
                var camera = new NSeries.Camera();
                camera.Connect(Address(device));
                try
                {
                    // The message holds an ampersand and spaces.
                    Assert.Equal(HHERR_CODE.NOERROR, camera.SetNotifyConfig(new NotifyConfig { ToAddr = "admin@example.com", Subject = "IP changed", Message = "New address & port" }));
                    // The file data goes out percent-encoded, with spaces as %20 and & as %26. The
                    // ampersand therefore stays part of fileData instead of starting a new query
                    // parameter, and the whole message reaches the device.
                    Assert.Contains(device.Requests, r => r.StartsWith("GET /cgi-bin/admin/filewrite?SAVE.filePath=/mnt/mtd/ipntfymessage.txt&SAVE.fileData=New%20address%20%26%20port "));
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void MacListedWithColonsIsRead()
        {
            using (var device = new NSeriesDevice.NSeriesDevice("admin", "pw"))
            {
                // The camera only has its address and is not connected. FillCamMAC reads the MAC
                // by itself from the device's listing of 00:11:22:33:44:55.
                var camera = new NSeries.Camera { conString = Address(device) };
                Assert.Equal(HHERR_CODE.HHERR_NOERROR, camera.FillCamMAC());
                Assert.Equal(new byte[] { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55 }, camera.MacAddress);
            }
        }

        // VideoSetForm's OK keeps what the camera supports: the display and scale groups stay enabled when it opens again
        [Fact]
        public void VideoDialogOkKeepsTheDisplayAndScaleSettingsSupported()
        {
            using (var device = new NSeriesDevice.NSeriesDevice("admin", "pw"))
            {
                var camera = new NSeries.Camera();
                camera.Connect(Address(device));
                try
                {
                    // Both support flags are set before the dialog opens. The assertions after OK
                    // check that the dialog's save left the setting-supported flags in place.
                    camera.SpecialParams.StreamDisplayState = VideoStreamDisplayState.streamScaleEnableSupported | VideoStreamDisplayState.streamDisplaySettingSupported;
                    camera.SpecialParams.IsImageCropEnabled = ImageCrop.streamImageCropSupported | ImageCrop.streamImageCropSettingSupported;
                    using (var form = new VideoSetForm((NSeriesVideoOptions)camera.GetVideoConfig(), camera))
                    {
                        form.Show();
                        ((System.Windows.Forms.Button)form.Controls.Find("btOk", true).Single()).PerformClick();
                        Assert.Equal(System.Windows.Forms.DialogResult.OK, form.DialogResult);
                    }
                    Assert.True(camera.SpecialParams.StreamDisplayState.HasFlag(VideoStreamDisplayState.streamDisplaySettingSupported));
                    Assert.True(camera.SpecialParams.IsImageCropEnabled.HasFlag(ImageCrop.streamImageCropSettingSupported));
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void PasswordChangedByTheHelperIsTheOneTheCameraLogsOnWith()
        {
            using (var device = new NSeriesDevice.NSeriesDevice("admin", "pw"))
            {
                var camera = new NSeries.Camera();
                camera.Connect(Address(device));
                // a message box that a failure shows is closed, so that the test ends
                var closer = new System.Windows.Forms.Timer { Interval = 500 };
                // On each 500 ms tick, every open modal form is closed.
                closer.Tick += (sender, e) => System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Where(f => f.Modal).ToList().ForEach(f => f.Close());
                closer.Start();
                try
                {
                    string password = "newpw";
                    // The new password is passed by ref together with 15 and a character class,
                    // and the helper must report success.
                    Assert.True(Peldatro.Camera.Helpers.CameraHelper.ChangePasswordForCamera(camera, ref password, 15, "[a-zA-Z0-9]"));
                }
                finally
                {
                    closer.Dispose();
                    camera.Disconnect();
                }
                var fresh = new NSeries.Camera();
                // After the change, the new password connects and the old default one fails.
                fresh.Connect(Address(device, "newpw"));
                fresh.Disconnect();
                Assert.ThrowsAny<Exception>(() => new NSeries.Camera().Connect(Address(device)));
            }
        }

        [Fact]
        public void SensorAlarmGoesOffOnlyWhenEveryTriggeredInputIsIdle()
        {
            // Two inputs are configured, both NormalOpen and both passed true.
            var config = new SensorConfig(2, 0, new[] { new SensorInput(SensorState.NormalOpen, true), new SensorInput(SensorState.NormalOpen, true) });
            // The listener type is looked up by name and built with Activator, and its non-public
            // SensorDataProcess is called through reflection. The test feeds it input reports
            // directly, with no device.
            Type type = typeof(SensorConfig).Assembly.GetType("Peldatro.NSeries.SensorAlarmListener");
            object listener = Activator.CreateInstance(type, new ConString { ip = "127.0.0.1" }, config);
            int offs = 0;
            // Each SensorOff raised adds one to offs.
            type.GetEvent("SensorOff").AddEventHandler(listener, new Peldatro.MotionDetection.AlarmEventHandler((sender, message) => offs++));
            Action<string, string> report = (input, state) => type.GetMethod("SensorDataProcess", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(listener, new object[] { input, state, new ALARM_STATUS_OUTPUT() });

            // the input monitor reports each input it watches: input 1 in alarm, input 2 idle
            report("1", "1");
            report("2", "0");
            // With input 1 in alarm and input 2 idle, one triggered input is still active, so no
            // SensorOff fires yet.
            Assert.Equal(0, offs);
            report("1", "0");
            // Once input 1 goes idle, both inputs are idle, and exactly one SensorOff is raised.
            Assert.Equal(1, offs);
        }

        [Fact]
        public void UPnPSearchEndsWhenItsTimeIsUp()
        {
            // This host's UPnP finder (stubs/UPNPLib) finds no device.
            var ended = new ManualResetEvent(false);
            int found = 0;
            // The search is given 200. Each device found would add one to found, and the
            // completion delegate sets the event.
            NSeries.Camera.SearchAllCam(200, (cam, param) => { Interlocked.Increment(ref found); return null; }, null, () => ended.Set());
            // The completion must arrive within 5 s, although the UPnP finder never ends a search
            // by itself.
            Assert.True(ended.WaitOne(5000));
            Assert.Equal(0, found);
        }

        /// <summary>
        /// Product codes map to display names. For example, "1003" gains an N prefix, "N6130"
        /// becomes the family name N61xx, and "13100" becomes N13100W while "13101" becomes N13100.
        /// </summary>
        [Theory]
        [InlineData("N1003-B", "N1000(v2)")]
        [InlineData("1003", "N1003")]
        [InlineData("N6130", "N61xx")]
        [InlineData("13100", "N13100W")]
        [InlineData("13101", "N13100")]
        [InlineData("N37210", "N37210")]
        [InlineData("CD120", "CD120")]
        public void ProductCodesGetTheirMarketingNames(string code, string model)
        {
            Assert.Equal(model, NSeries.Camera.GetMarketingModel(code));
        }
    }
}
