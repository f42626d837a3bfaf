using System;
using System.IO;
using System.Linq;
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

                    int frames = 0;
                    camera.FrameRecived += (sender, frame) => Interlocked.Increment(ref frames);
                    camera.GetVideoStream();
                    for (int i = 0; i < 100 && frames == 0; i++)
                        Thread.Sleep(100);
                    Assert.True(frames > 0);
                    Assert.Equal(StreamFormat.H264, ((NSeriesVideoOptions)camera.GetVideoConfig()).VideoFormat);
                    Assert.Contains(device.Requests, r => r.StartsWith("PLAY rtsp://127.0.0.1:" + device.RtspPort + "/"));
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void ChangedImageSettingIsSentAsOneUpdate()
        {
            using (var device = new NSeriesDevice.NSeriesDevice("admin", "pw"))
            {
                var camera = new NSeries.Camera();
                camera.Connect(Address(device));
                try
                {
                    var image = (NSeriesImageOptions)camera.GetImageOptions();
                    Assert.Equal(50, image.Brightness);
                    Assert.True(image.IsBrightnessSupported);
                    Assert.False(image.IsHueSupported);
                    // The options handed out are the live ones: a changed copy is what gets sent.
                    var changed = (NSeriesImageOptions)image.Clone();
                    changed.Brightness = 70;
                    camera.SetImageOptions(changed);
                    for (int i = 0; i < 50 && device.Params["root.ImageSource.I0.Sensor.Brightness"] != "70"; i++)
                        Thread.Sleep(100);
                    Assert.Equal("70", device.Params["root.ImageSource.I0.Sensor.Brightness"]);
                    Assert.Contains(device.Requests, r => r.StartsWith("GET /cgi-bin/admin/param?action=update&ImageSource.I0.Sensor.Brightness=70 "));
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void ARecordFileOpensAfterAReconfigurationThatReconnects()
        {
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
                new BinaryFormatter().Serialize(stream, new NSeries.Camera { conString = Address(device) });
                stream.Position = 0;
                var received = (NSeries.Camera)new BinaryFormatter().Deserialize(stream);

                Assert.Equal(new[] { "0" }, received.AvailableProfiles.Select(p => p.ProfileKey));
            }
        }

        [Fact]
        public void UnknownModelFailsTheConnect()
        {
            using (var device = new NSeriesDevice.NSeriesDevice("admin", "pw"))
            {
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
                Assert.Throws<CameraConnectParamsInvalidException>(() => new NSeries.Camera().Connect(Address(device, "bad")));
                // Every user level is tried before the login counts as wrong.
                Assert.Contains(device.Requests, r => r.StartsWith("GET /cgi-bin/operator/param?action=list"));
                Assert.Contains(device.Requests, r => r.StartsWith("GET /cgi-bin/view/param?action=list"));
            }
        }

        [Fact]
        public void UPnPSearchEndsWhenItsTimeIsUp()
        {
            // This host's UPnP finder (stubs/UPNPLib) finds no device.
            var ended = new ManualResetEvent(false);
            int found = 0;
            NSeries.Camera.SearchAllCam(200, (cam, param) => { Interlocked.Increment(ref found); return null; }, null, () => ended.Set());
            Assert.True(ended.WaitOne(5000));
            Assert.Equal(0, found);
        }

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
