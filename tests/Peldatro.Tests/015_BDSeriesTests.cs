/*
 * Drives a BD-series camera client against a BdCamera device on the loopback interface and checks
 * both sides. It checks what the client reads after Connect, and what the device's Params
 * dictionary and Received request log hold after each setter, template or PTZ command. Each test
 * creates its own device and connects through Address. Most tests disconnect in finally, inside
 * the using block, so the camera is disconnected before the device is disposed. Asynchronous
 * results such as frames, alarms, event monitors and PTZ commands are awaited by bounded polling
 * loops or blocking takes with timeouts. The fisheye and resolution-list tests run without any
 * device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BDSeriesDevice;
using Peldatro.BDSeries;
using Peldatro.Camera;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    /// <summary>
    /// A BD-series camera against the loopback stand-in of the device (stubs/BDSeriesDevice): param
    /// CGI over HTTP, an H.264 RTSP stream and the UDP search, all on 127.0.0.1.
    /// </summary>
    public class BDSeriesTests
    {
        /// <summary>
        /// Builds the connection string for a device: port and HttpPort both take the device's HTTP
        /// port, RtspPort its RTSP port, login is always admin and ProfileKey "0". The password
        /// defaults to admin, so tests of a changed password pass their own.
        /// </summary>
        private static ConString Address(BdCamera device, string password = "admin")
        {
            return new ConString { ip = "127.0.0.1", port = (ushort)device.HttpPort, HttpPort = (ushort)device.HttpPort, RtspPort = (ushort)device.RtspPort, login = "admin", password = password, ProfileKey = "0" };
        }

        [Fact]
        public void ConnectReadsModelSettingsAndProfilesAndLiveVideoDeliversFrames()
        {
            using (var device = new BdCamera("admin", "admin"))
            {
                var camera = new BDSeries.Camera();
                try
                {
                    camera.Connect(Address(device));
                    Assert.Equal(ConStatus.Connected, camera.status);
                    // Connect reads the model name and video options from the device's params. The
                    // H.264 settings must report bitrate 4096 and 1920x1080, and the profiles must
                    // list H264-1 then MJPEG, with H264-1 current.
                    Assert.Equal("BD4330", camera.CamModel);
                    var video = (BDSeriesVideoOptions)camera.GetVideoConfig();
                    Assert.Equal(4096u, video.Bitrate_H264);
                    Assert.Equal("1920x1080", video.ResolutionRepresentation_H264);
                    Assert.Equal(new[] { "H264-1", "MJPEG" }, camera.AvailableProfiles.Select(p => p.Name));
                    Assert.Equal("H264-1", camera.CurrentProfile.Name);
                    Assert.Equal(50, camera.GetImageOptions().Saturation); // the image dialog's saturation is the colour level

                    // frames is counted with Interlocked because FrameRecived is raised off the
                    // test thread; the loop below polls it up to 100 times at 100 ms, about 10 s,
                    // and stops at the first frame.
                    int frames = 0;
                    camera.FrameRecived += (sender, frame) => Interlocked.Increment(ref frames);
                    camera.GetVideoStream();
                    for (int i = 0; i < 100 && frames == 0; i++)
                        Thread.Sleep(100);
                    Assert.True(frames > 0);
                    // The device logs every request line; this PLAY line shows the stream was
                    // requested over RTSP on the device's port at path /h264.
                    Assert.Contains(device.Received(), r => r.StartsWith("PLAY rtsp://127.0.0.1:" + device.RtspPort + "/h264"));
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        // The motion detector settings (018 MotionDetectorSetting.Show, the client's motion detector button) show
        // the camera's zones over its live picture, which the camera's player gives.
        [Fact]
        public void MotionDetectorSettingsOpenOverTheLivePicture()
        {
            using (var device = new BdCamera("admin", "admin"))
            {
                var camera = new BDSeries.Camera();
                try
                {
                    camera.Connect(Address(device));
                    Peldatro.MotionDetection.ConfigForm opened = null;
                    // A Windows Forms timer ticks only while a message loop runs on this thread,
                    // so its ticks come from the loop Show runs. Every 200 ms it looks for a
                    // visible ConfigForm among the open forms, stops itself and closes that form,
                    // which lets Show return.
                    using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
                    {
                        timer.Tick += (sender, e) =>
                        {
                            opened = System.Windows.Forms.Application.OpenForms.OfType<Peldatro.MotionDetection.ConfigForm>().FirstOrDefault(f => f.Visible);
                            if (opened != null)
                            {
                                timer.Stop();
                                opened.Close();
                            }
                        };
                        timer.Start();
                        MotionDetectorSetting.Show(camera);
                    }
                    // opened stays null unless a tick found the form visible.
                    Assert.NotNull(opened);
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void ChangedAdminPasswordIsTheOneTheCameraLogsOnWith()
        {
            using (var device = new BdCamera("admin", "admin"))
            {
                var camera = new BDSeries.Camera();
                try
                {
                    camera.Connect(Address(device));
                    // users[0] is the admin account; changing its password and writing it back
                    // must report HHERR_OK.
                    var users = camera.GetUserConfig();
                    Assert.Equal("admin", users[0].username);
                    users[0].password = "newpw";
                    Assert.Equal(HHERR_CODE.HHERR_OK, camera.SetUserConfig(users));
                }
                finally
                {
                    camera.Disconnect();
                }
                // A fresh camera must log on with the new password and still see the admin at
                // level 7. A camera still using admin/admin must fail to connect, so the device
                // itself now checks the new password.
                var fresh = new BDSeries.Camera();
                fresh.Connect(Address(device, "newpw"));
                Assert.Equal(7, fresh.GetUserConfig()[0].level);
                fresh.Disconnect();
                Assert.Throws<CameraConnectionException>(() => new BDSeries.Camera().Connect(Address(device)));
            }
        }

        [Fact]
        public void CameraOfAnotherBrandIsRefused()
        {
            using (var device = new BdCamera("admin", "admin"))
            {
                // Replacing the brand parameters makes the device report another manufacturer and
                // product name.
                device.Params["root.Brand.WebURL"] = "www.example.com";
                device.Params["root.Brand.ProdShortName"] = "XY100";
                var camera = new BDSeries.Camera();

                // Connect wraps the UnknownManufacturerException in a CameraConnectionException
                // and leaves the camera's status at ConnectionError.
                var e = Assert.Throws<CameraConnectionException>(() => camera.Connect(Address(device)));
                Assert.IsType<UnknownManufacturerException>(e.InnerException);
                Assert.Equal(ConStatus.ConnectionError, camera.status);
            }
        }

        [Fact]
        public void SetVideoConfigSendsOnlyTheChangedSettings()
        {
            using (var device = new BdCamera("admin", "admin"))
            {
                var camera = new BDSeries.Camera();
                try
                {
                    camera.Connect(Address(device));
                    var video = (BDSeriesVideoOptions)camera.GetVideoConfig();
                    // Only WhiteBalance differs from what GetVideoConfig read.
                    video.WhiteBalance = "manual";

                    camera.SetVideoConfig(video);

                    Assert.Equal("manual", device.Params["root.ImageSource.I0.Sensor.WhiteBalance"]);
                    // Exactly one update request may reach the device, and it carries only the
                    // changed WhiteBalance parameter. No other setting is rewritten and no
                    // reconnect is asked for.
                    Assert.Single(device.Received(), r => r.Contains("action=update"));
                    Assert.Contains("GET /cgi-bin/admin/param.cgi?action=update&ImageSource.I0.Sensor.WhiteBalance=manual", device.Received());
                    Assert.False(camera.NeedReconnect);
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void ChangedProfileIsWrittenToTheCameraAndNeedsReconnect()
        {
            using (var device = new BdCamera("admin", "admin"))
            {
                var camera = new BDSeries.Camera();
                try
                {
                    camera.Connect(Address(device));
                    // The profiles are edited on clones, so the camera's own list stays as read
                    // until the edited list is assigned back; SetVideoConfig then writes the
                    // profiles along with the video options.
                    var profiles = camera.AvailableProfiles.Select(p => (ProfileInfo)p.Clone()).ToList();
                    ((BDProfileInfo)profiles[0]).Resolution = "704x576";
                    profiles[1].IsEnable = false;
                    camera.AvailableProfiles = profiles;

                    camera.SetVideoConfig(camera.GetVideoConfig());

                    // The resolution parameter keeps one entry per stream, and the assertion shows
                    // the MJPEG entry first. The disabled MJPEG profile becomes disable and the
                    // H.264 profile's 704x576 becomes d1. Unlike the white balance change, a
                    // changed profile sets NeedReconnect.
                    Assert.Equal("disable,d1", device.Params["root.Image.I0.Appearance.Resolution"]);
                    Assert.True(camera.NeedReconnect);
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void ASecondH264StreamIsListedAsAProfile()
        {
            using (var device = new BdCamera("admin", "admin"))
            {
                // Three resolution entries make the camera list a second H.264 profile between
                // H264-1 and MJPEG; its cif entry is shown as 352x288.
                device.Params["root.Image.I0.Appearance.Resolution"] = "d1,1080p,cif";
                var camera = new BDSeries.Camera();
                try
                {
                    camera.Connect(Address(device));

                    Assert.Equal(new[] { "H264-1", "H264-2", "MJPEG" }, camera.AvailableProfiles.Select(p => p.Name));
                    Assert.Equal("352x288", ((BDProfileInfo)camera.AvailableProfiles[1]).Resolution);
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void VideoStreamOfADisconnectedCameraIsRefusedEveryTime()
        {
            using (var device = new BdCamera("admin", "admin"))
            {
                var camera = new BDSeries.Camera();
                // Connecting and then disconnecting leaves a camera that was once connected. Each
                // GetVideoStream call must still throw, keep the status Disconnected and send no
                // PLAY to the device.
                camera.Connect(Address(device));
                camera.Disconnect();

                Assert.Throws<CameraStreamReceivingException>(() => camera.GetVideoStream());
                Assert.Throws<CameraStreamReceivingException>(() => camera.GetVideoStream());
                Assert.Equal(ConStatus.Disconnected, camera.status);
                Assert.DoesNotContain(device.Received(), r => r.StartsWith("PLAY "));
            }
        }

        [Fact]
        public void EventSettingsSendTheMotionRecordFrameInterval()
        {
            using (var device = new BdCamera("admin", "admin"))
            {
                var camera = new BDSeries.Camera();
                try
                {
                    camera.Connect(Address(device));

                    // MotionRecordPreTime and MotionRecordFrameInterval land on action A6 of event
                    // E1 as PreTime and BestEffortInterval, written as decimal strings.
                    camera.SetEventConfig(new BDSeries.Camera.EventIOptions { MotionRecordPreTime = 2, MotionRecordFrameInterval = 5 });

                    Assert.Equal("2", device.Params["root.Event.E1.Actions.A6.PreTime"]);
                    Assert.Equal("5", device.Params["root.Event.E1.Actions.A6.BestEffortInterval"]);
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        // BD75-5: inputs 2 to 4 are events E3 to E5, whose own Enabled flag is off on the camera
        [Fact]
        public void FtpInputAlarmsTwoToFourOfABD75_5AreReadBackOn()
        {
            using (var device = new BdCamera("admin", "admin"))
            {
                // The model is set to BD75_5 and events E3 to E5 start with Enabled set to no.
                // Reading the FTP options back must still give true for inputs 2 to 4.
                device.Params["root.Brand.ProdShortName"] = BDSeries.Camera.BD75_5;
                foreach (string e in new[] { "E3", "E4", "E5" })
                    device.Params["root.Event." + e + ".Enabled"] = "no";
                var camera = new BDSeries.Camera();
                try
                {
                    camera.Connect(Address(device));

                    camera.SetFTPConfig(new FtpOptions { InputAlarm2 = true, InputAlarm3 = true, InputAlarm4 = true });

                    var read = camera.GetFTPConfig();
                    Assert.Equal(new[] { true, true, true }, new[] { read.InputAlarm2, read.InputAlarm3, read.InputAlarm4 });
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void MailPasswordWithAnAmpersandIsKeptWhole()
        {
            using (var device = new BdCamera("admin", "admin"))
            {
                var camera = new BDSeries.Camera();
                try
                {
                    camera.Connect(Address(device));
                    var mail = camera.GetMailConfig();
                    // An ampersand separates parameters in a query string, so the password has to
                    // be escaped on its way to param.cgi; the device must store all five
                    // characters.
                    mail.MailPwd = "pa&ss";

                    camera.SetMailConfig(mail);

                    Assert.Equal("pa&ss", device.Params["root.SMTP.Authentication.A1.Password"]);
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void ResolutionListCopiedAndChangedLeavesTheOriginalAsItWas()
        {
            var resolutions = new CameraSettingParam("1080p,d1", "mjpeg,h264");
            var copy = (CameraSettingParam)resolutions.Clone();

            // Changing the copy's H264 entry must leave the original's text as 1080p,d1, so the
            // clone has to hold its own list rather than share the original's.
            copy[StreamFormat.H264] = CameraSettingParam.DisableValue;

            Assert.Equal("1080p,d1", resolutions.ToString());
        }

        // A settings template applied to the camera (LoadTemplate): only its items are written.
        [Fact]
        public void TemplateWithMailSettingsAloneIsApplied()
        {
            using (var device = new BdCamera("admin", "admin"))
            {
                var camera = new BDSeries.Camera();
                try
                {
                    camera.Connect(Address(device));

                    // A template holding only MailInputBestEffort, checked, is applied by writing
                    // IncludeBestEffort=yes on action A4 of event E0.
                    camera.LoadTemplate(new List<SettingsItemDescription> { new SettingsItemDescription { name = "MailInputBestEffort", Check = true } });

                    Assert.Equal("yes", device.Params["root.Event.E0.Actions.A4.IncludeBestEffort"]);
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void TemplateTvStandardSelectedIsSentToTheCamera()
        {
            using (var device = new BdCamera("admin", "admin"))
            {
                var camera = new BDSeries.Camera();
                try
                {
                    camera.Connect(Address(device));

                    // values holds the choices and selvalIndex the chosen one, so index 1 selects
                    // NTSC; the camera must send it through tvsystem.cgi as tvsystem=0.
                    camera.LoadTemplate(new List<SettingsItemDescription> { new SettingsItemDescription { name = "TvStandart", values = new[] { "PAL", "NTSC" }, selvalIndex = 1 } });

                    Assert.Contains("GET /cgi-bin/tvsystem.cgi?tvsystem=0", device.Received());
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void TemplateThatFailsEveryTryIsReportedAsFailed()
        {
            using (var device = new BdCamera("admin", "admin"))
            {
                // With root.SMTP.FromEmail removed from the device, the mail item of the template
                // cannot be applied, and LoadTemplate must throw CameraTemplateLoadingException.
                device.Params.Remove("root.SMTP.FromEmail");
                var camera = new BDSeries.Camera();
                var finished = new List<bool>();
                camera.TemplateLoadingFinished += (sender, ok) => finished.Add(ok);
                try
                {
                    camera.Connect(Address(device));

                    Assert.Throws<CameraTemplateLoadingException>(() => camera.LoadTemplate(
                        new List<SettingsItemDescription> { new SettingsItemDescription { name = "MailInputBestEffort", Check = true } }));
                    // TemplateLoadingFinished must be raised once, with false, for the whole
                    // failed load.
                    Assert.Equal(new[] { false }, finished);
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void TemplateScheduleEndingOnAnEarlierMinuteSendsItsDuration()
        {
            using (var device = new BdCamera("admin", "admin"))
            {
                var camera = new BDSeries.Camera();
                try
                {
                    camera.Connect(Address(device));
                    var schedule = new CamSchedule { Enabled = true };
                    // new DateTime() is midnight of its zero day, so the element runs from 08:30
                    // to 17:15. The device stores a start time and a duration: 17:15 minus 08:30
                    // borrows an hour because 15 < 30, giving 8 h 45 min. The duration is written
                    // as 8:45 with its hour unpadded, while the start time is 08:30.
                    schedule.Everyday.Add(new ScheduleElement(new DateTime().AddHours(8).AddMinutes(30), new DateTime().AddHours(17).AddMinutes(15), true));

                    camera.LoadTemplate(new List<SettingsItemDescription> { new SettingsItemDescription { name = "Schedule", varObj = schedule } });

                    Assert.Equal("08:30", device.Params["root.Recording.R0.StartTime"]);
                    Assert.Equal("8:45", device.Params["root.Recording.R0.Duration"]);
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        // A camera whose resolutions include 5m shifts the motion grid by the current resolution: an area read
        // and moved by one cell is written back where it was read, moved by that cell.
        [Fact]
        public void MovedMotionAreaIsWrittenWhereItWasRead()
        {
            using (var device = new BdCamera("admin", "admin"))
            {
                // Adding 5m to the device's resolution list turns on the resolution-dependent grid
                // shift; M0 spans 10 to 20 before the move.
                device.Params["root.Properties.Image.Resolution"] = "5m,1080p,720p,d1,cif";
                device.Params["root.Motion.M0.Left"] = "10";
                device.Params["root.Motion.M0.Right"] = "20";
                var camera = new BDSeries.Camera();
                try
                {
                    camera.Connect(Address(device));
                    var detectors = camera.GetMotionDetectorConfigList();
                    var area = detectors[0].MonitoredAreas[0];
                    // The area is moved by one in X in the camera's coordinates. Whatever shift
                    // the read applied, the write must undo it, so Left and Right come back as
                    // 10+1=11 and 20+1=21.
                    area.Bounds = new System.Drawing.Rectangle(area.Bounds.X + 1, area.Bounds.Y, area.Bounds.Width, area.Bounds.Height);

                    camera.SetMotionDetectorConfigList(detectors);

                    Assert.Equal("11", device.Params["root.Motion.M0.Left"]);
                    Assert.Equal("21", device.Params["root.Motion.M0.Right"]);
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void MotionAndInputLinesOfTheEventMonitorRaiseTheAlarms()
        {
            using (var device = new BdCamera("admin", "admin"))
            {
                device.Params["root.Event.E0.Enabled"] = "yes";
                var camera = new BDSeries.Camera();
                // A BlockingCollection lets the test wait, with a timeout, for alarms raised on
                // the camera's threads.
                var alarms = new System.Collections.Concurrent.BlockingCollection<string>();
                camera.MotionDetectorAlarm += (sender, args) => alarms.Add("motion " + args.IsAlarmOn);
                camera.InputAlarm += (sender, args) => alarms.Add("input " + args.IsAlarmOn);
                try
                {
                    camera.Connect(Address(device));
                    // Waits up to about 5 s until the camera's monitor request is open at the
                    // device, so the events below have a monitor to go to.
                    for (int i = 0; i < 100 && device.MonitorCount == 0; i++)
                        Thread.Sleep(50);

                    // The first motion line has Triggered=0 and must raise no alarm, since the two
                    // alarms taken must be exactly the input and the triggered motion.
                    device.SendEvent("Motion:Level=3;Triggered=0");
                    device.SendEvent("Motion:Level=80;Triggered=1");
                    device.SendEvent("IO:Status=10000000000000;");

                    // The camera raises its alarms through BeginInvoke, so they may come in either order.
                    string first, second;
                    Assert.True(alarms.TryTake(out first, 5000));
                    Assert.True(alarms.TryTake(out second, 5000));
                    Assert.Equal(new[] { "input True", "motion True" }, new[] { first, second }.OrderBy(a => a));
                    // The monitor request names the groups Motion and IO, in that order.
                    Assert.Contains(device.Received(), r => r.StartsWith("GET /cgi-bin/admin/eventdata.cgi?action=monitor&group=Motion,IO,"));
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void EventMonitorOfSeveralDetectorsIsReopenedWhenTheCameraEndsIt()
        {
            using (var device = new BdCamera("admin", "admin"))
            {
                // Giving the device a Motion1 section adds a second detector, which the monitor
                // request must list as group Motion1 between Motion and IO.
                device.Params["root.Motion1.Sensitivity"] = "50";
                device.Params["root.Motion1.DetectionLevel"] = "50";
                var camera = new BDSeries.Camera();
                var alarms = new System.Collections.Concurrent.BlockingCollection<string>();
                camera.MotionDetectorAlarm += (sender, args) => alarms.Add("motion " + args.IsAlarmOn);
                try
                {
                    camera.Connect(Address(device));
                    for (int i = 0; i < 100 && device.MonitorCount == 0; i++)
                        Thread.Sleep(50);
                    Assert.Contains(device.Received(), r => r.StartsWith("GET /cgi-bin/admin/eventdata.cgi?action=monitor&group=Motion,Motion1,IO,"));

                    // EndMonitors closes the device's open monitors; the loop then waits until the
                    // camera has opened a new one, and a motion line sent afterwards must still
                    // raise an alarm.
                    device.EndMonitors();
                    for (int i = 0; i < 100 && device.MonitorCount == 0; i++)
                        Thread.Sleep(50);
                    device.SendEvent("Motion:Level=80;Triggered=1");

                    string alarm;
                    Assert.True(alarms.TryTake(out alarm, 5000));
                    Assert.Equal("motion True", alarm);
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        // The PTZ commands are queued and sent by a thread of their own; holding the queue keeps the next ones
        // queued together, as when keys follow each other faster than the camera answers.
        [Fact]
        public void ZoomStopQueuedBeforeAFocusKeyStopsTheZoom()
        {
            using (var device = new BdCamera("admin", "admin"))
            {
                var camera = new BDSeries.Camera();
                // ptz is disposed in finally before the camera disconnects.
                var ptz = new PTZ(camera, false, false, true, true);
                try
                {
                    camera.Connect(Address(device));
                    ptz.ZoomPlus();
                    // The zoom-in command must reach the device before the queue is held, so the
                    // stop below follows a zoom that is running.
                    for (int i = 0; i < 100 && !device.Received().Contains("GET /cgi-bin/com/ptz.cgi?continuouszoommove=10"); i++)
                        Thread.Sleep(50);

                    // The private ptzCommands object is read by reflection and locked, so StopZoom
                    // and FocusPlus are both queued while the sending thread cannot take either;
                    // they wait in the queue together until the lock is released.
                    lock (typeof(PTZ).GetField("ptzCommands", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(ptz))
                    {
                        ptz.StopZoom();
                        ptz.FocusPlus();
                    }
                    // The test waits for the focus command, queued after the stop. It then
                    // requires the zoom stop to have been sent as well, rather than dropped in
                    // favour of the later key.
                    for (int i = 0; i < 100 && !device.Received().Contains("GET /cgi-bin/com/ptz.cgi?continuousfocusmove=10"); i++)
                        Thread.Sleep(50);

                    Assert.Contains("GET /cgi-bin/com/ptz.cgi?continuouszoommove=0", device.Received());
                }
                finally
                {
                    ptz.Dispose();
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void FisheyeTiltMovesAfterAZoomChange()
        {
            var eptz = new EPTZWrapper();

            // A zoom change before the tilt must not keep the tilt from moving: a tilt of -5 after
            // zoom 0.5 must read back as -5.
            eptz.ChangeZoomParameters(0.5f);
            eptz.ChangePanTiltParameters(-5, EPTZFunction.Tilt);

            Assert.Equal(-5, eptz.Tilt);
        }

        [Fact]
        public void VideoDialogOpensForACameraAtWdrLevelFour()
        {
            using (var device = new BdCamera("admin", "admin"))
            {
                var camera = new BDSeries.Camera();
                try
                {
                    camera.Connect(Address(device));
                    var options = (BDSeriesVideoOptions)camera.GetVideoConfig();
                    // FunctionWDR "4" is the level the dialog is opened at; the dialog must build
                    // and show without throwing.
                    options.FunctionWDR = "4";

                    using (var dialog = new VideoSetForm_bw20120628NSA(options, camera))
                    {
                        dialog.Show();
                        Assert.True(dialog.Visible);
                    }
                }
                finally
                {
                    camera.Disconnect();
                }
            }
        }

        [Fact]
        public void ARecordFileTakesTheFrameRateOfTheCamera()
        {
            // A unique name in the temp folder keeps repeated runs apart; the file is deleted in
            // finally.
            string file = Path.Combine(Path.GetTempPath(), "015_rec_" + Guid.NewGuid().ToString("N") + ".avi");
            using (var device = new BdCamera("admin", "admin"))
            {
                var camera = new BDSeries.Camera();
                try
                {
                    camera.Connect(Address(device));
                    var recorder = new BDSeries.Recorder(camera);

                    // The file is opened and closed with no frame written, so the frame rate of 25
                    // has to come from the camera's settings rather than from measured time
                    // stamps.
                    WrittenFile target = recorder.OpenFile(file, ContainerFormat.Avi);
                    recorder.CloseFile(target);

                    Assert.Equal(25u, target.TimeStampStatistic.FrameRate);
                }
                finally
                {
                    camera.Disconnect();
                    File.Delete(file);
                }
            }
        }
    }
}
