using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using BDRDevice;
using Peldatro.BDRSeries;
using Peldatro.Camera;
using Peldatro.CameraStream;
using Peldatro.RecordFileStream;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    /// <summary>
    /// The BDR driver against the stand-in recorder of stubs/BDRDevice on 127.0.0.1.
    /// </summary>
    public class BDRSeriesTests
    {
        private static ConString At(BdrRecorder recorder, uint channel = 1, string password = "123456")
        {
            return new ConString { ip = "127.0.0.1", port = (ushort)recorder.HttpPort, HttpPort = (ushort)recorder.HttpPort, channel = channel, login = "Admin", password = password };
        }

        [Fact]
        public void ConnectTakesTheModelFromLoginAndTheChannelNameFromSysconfig()
        {
            using (var recorder = new BdrRecorder("Admin", "123456"))
            using (var device = new Device())
            {
                // Connect reports success by return code, while a failed login surfaces as an
                // exception (see the wrong-password test).
                Assert.Equal(HHERR_CODE.HHERR_SUCCESS, device.Connect(At(recorder)));

                Assert.Equal(ConStatus.CONNECTED, device.status);
                Assert.Equal("bdr16v", device.CamModel);
                Assert.Equal("NVR-bdr16v", device.DeviceName);
                Assert.Equal(4u, device.ChannelNum);
                Assert.Equal("NVR, Camera 1 (127.0.0.1)", device.ChannelName);
                // The first three requests must be two logins and then the system config, in that
                // order; later requests are not checked.
                Assert.Equal(new[] { "GET /auth/login", "GET /auth/login", "GET /sysconfig.xml" }, recorder.Received().Take(3));
            }
        }

        [Fact]
        public void NetworkSettingsAndUserRightsComeFromTheRecorder()
        {
            using (var recorder = new BdrRecorder("Admin", "123456"))
            using (var device = new Device())
            {
                device.Connect(At(recorder));

                IAMNetworkOptions network = device.GetNetworkConfig();
                Assert.Equal("255.255.255.0", network.Subnet);
                Assert.False(network.DHCPOn);
                Assert.Equal(recorder.HttpPort, network.WebPort);
                // ACC-1 = 2: admin rights on the channels of ACC-2 = 30 (1..4).
                Assert.Equal(UserSecurityLevelType.SUPER_USER, device.SecurityLevel);

                // Each write replaces the recorder's reply for that path, so the next
                // GetUserSecurityLevel call reads the new rights.
                recorder.Bodies["/information/authority_get"] = "{\"Code\":\"success\",\"ACC-1\":\"4\",\"ACC-2\":\"15\"}";
                Assert.Equal(UserSecurityLevelType.LARGE_USER, device.GetUserSecurityLevel());
                recorder.Bodies["/information/authority_get"] = "{\"Code\":\"success\",\"ACC-1\":\"2\",\"ACC-2\":\"1\"}";
                // The same ACC-1 level as the first reply but a different ACC-2 channel set gives
                // no level at all.
                Assert.Equal(UserSecurityLevelType.UNDEFINED, device.GetUserSecurityLevel());
            }
        }

        [Fact]
        public void LiveVideoOfTheChannelArrivesFromItsMainStream()
        {
            using (var recorder = new BdrRecorder("Admin", "123456"))
            using (var device = new Device())
            {
                StreamFrame frame = null;
                var arrived = new ManualResetEvent(false);
                // Only the first frame is kept and signalled, because later frames keep arriving
                // on the stream's own thread until CloseVideoStream.
                device.FrameRecived += (sender, data) => { if (frame == null) { frame = (StreamFrame)data; arrived.Set(); } };
                device.Connect(At(recorder));

                Assert.Equal(HHERR_CODE.HHERR_SUCCESS, device.GetVideoStream());
                Assert.True(arrived.WaitOne(10000));
                Assert.True(frame.IsVideo);
                Assert.Equal(StreamFormat.H264, device.StreamInfo.VideoFormat);
                // CH01M is the path of channel 1's main stream, and it must be played on the
                // recorder's RTSP port.
                Assert.Contains(recorder.Received(), r => r.StartsWith("PLAY rtsp://127.0.0.1:" + recorder.RtspPort + "/CH01M"));
                device.CloseVideoStream();
            }
        }

        [Fact]
        public void ArchiveOfAStreamedChannelIsListedAndPlayedBack()
        {
            using (var recorder = new BdrRecorder("Admin", "123456"))
            using (var device = new Device())
            {
                var live = new ManualResetEvent(false);
                device.FrameRecived += (sender, data) => live.Set();
                device.Connect(At(recorder));
                DateTime begin = DateTime.Now;
                device.GetVideoStream();
                Assert.True(live.WaitOne(10000));
                device.CloseVideoStream();

                List<FrameStream> streams;
                DataTable found;
                // The search window runs from a minute before the live stream started to a minute
                // after now, so the short recording made by the live stream lies inside it.
                Assert.Equal(HHERR_CODE.HHERR_SUCCESS, device.GetFrameStreams(new TimeSpanBound(begin.AddMinutes(-1), DateTime.Now.AddMinutes(1)), out streams, out found, false));
                DataRow row = Assert.Single(found.Rows.Cast<DataRow>());
                Assert.Equal((short)1, row["CHANNEL"]);

                var playback = new PlaybackRTSPSource(device);
                playback.StreamInfo.RtspPort = recorder.RtspPort; // the recorder's 554 is this stand-in's port
                var played = new ManualResetEvent(false);
                playback.NewFrame += (sender, frame) => { if (frame.IsVideo) played.Set(); };
                // Playback starts at the found row's TIMETAG, and the finally block stops it even
                // when no frame arrives in time.
                playback.Start((DateTime)row["TIMETAG"]);
                try { Assert.True(played.WaitOne(10000)); }
                finally { playback.Stop(); }
                // The archive is played from a path built from the live path with a PB suffix.
                Assert.Contains(recorder.Received(), r => r.StartsWith("PLAY rtsp://127.0.0.1:" + recorder.RtspPort + "/CH01MPB"));
            }
        }

        [Fact]
        public void ChannelsOfOneRecorderLogInOnce()
        {
            using (var recorder = new BdrRecorder("Admin", "123456"))
            using (var first = new Device())
            using (var second = new Device())
            {
                first.Connect(At(recorder, 1));
                Assert.Equal(HHERR_CODE.HHERR_SUCCESS, second.Connect(At(recorder, 2)));

                Assert.Equal("bdr16v", second.CamModel);
                Assert.Equal("NVR, Camera 2 (127.0.0.1)", second.ChannelName);
                // Two logins is exactly what one Connect makes in the first test, so the second
                // channel reuses the recorder's session and adds none.
                Assert.Equal(2, recorder.Received().Count(r => r == "GET /auth/login"));
            }
        }

        [Fact]
        public void WrongPasswordFailsTheConnectionAndTheCheck()
        {
            using (var recorder = new BdrRecorder("Admin", "123456"))
            using (var device = new Device())
            {
                var e = Assert.Throws<CameraConnectionException>(() => device.Connect(At(recorder, 1, "000000")));
                Assert.Equal(ConStatus.CONNECTION_ERROR, device.status);
                // The check can be run on the same device after a failed Connect and logs in anew
                // each time, so the right password succeeds right after the wrong one.
                Assert.False(device.AuthorizationParamValidate(At(recorder, 1, "000000")));
                Assert.True(device.AuthorizationParamValidate(At(recorder)));
            }
        }

        [Fact]
        public void ReplyWithoutSuccessCodeIsRefused()
        {
            using (var recorder = new BdrRecorder("Admin", "123456"))
            using (var device = new Device())
            {
                device.Connect(At(recorder));

                // The success code is required in every reply; a reply that names another code and
                // a reply with no code fail with different inner exceptions.
                recorder.Bodies["/information/sys_info_get"] = "{\"Code\":\"busy\"}";
                var bad = Assert.Throws<CameraParamsReceptionException>(() => device.FillCamInfo());
                Assert.IsType<BadReturnCodeInDeviceResponseException>(bad.InnerException);

                recorder.Bodies["/information/sys_info_get"] = "{\"SW\":\"3.0.12\"}";
                var none = Assert.Throws<CameraParamsReceptionException>(() => device.FillCamInfo());
                Assert.IsType<DeviceResponseNotContainsReturnCodeException>(none.InnerException);
            }
        }
    }
}
