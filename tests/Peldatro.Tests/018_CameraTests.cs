/*
 * Tests the camera layer through its public calls: recording into a Dravinia file, motion-detector
 * areas and schedules, camera schedules, listener stop voting, joint-use registration, sound
 * alarms, washer defaults, reboot and dialog states, and cleanup of serialized camera copies. Most
 * tests build their objects directly against the loopback address with no device running. The
 * recorder and audio tests feed hand-made frames through the shared Frame and Sound helpers. The
 * recorder test then reads the written bytes back as marshalled structs with ReadStruct, so its
 * checks depend on the struct layouts matching the file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Peldatro.AudioFilter;
using Peldatro.Camera;
using Peldatro.CameraStream;
using Peldatro.MotionDetection;
using Peldatro.RecordFileStream;
using Schedule;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    public class CameraTests
    {
        /// <summary>
        /// Builds a frame whose Length is always the full content length, so callers cannot pass a
        /// short or partial payload.
        /// </summary>
        private static BaseFrame Frame(FrameType type, DateTime time, byte[] content, StreamFormat encoding = StreamFormat.H264)
        {
            return new BaseFrame { Type = type, FrameTime = time, Content = content, Length = content.Length, EncodingType = encoding };
        }

        [Fact]
        public void RecorderWritesFramesFromTheFirstKeyFrameIntoADraviniaFile()
        {
            // The camera has no connection, only an address and a name, which is all the recorder
            // needs for writing a file.
            var camera = new Peldatro.BSSeries.Camera(null);
            camera.conString = new ConString { ip = "127.0.0.1" };
            camera.DeviceName = "Door";
            var recorder = new Peldatro.BSSeries.Recorder(camera);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dravinia");
            var t = new DateTime(2024, 5, 1, 12, 0, 0);
            try
            {
                WrittenFile file = recorder.OpenFile(path, ContainerFormat.Dravinia);
                // This P-frame comes before any I-frame, so the assertions below expect it to be
                // dropped: only the I-frame and the P-frame after it are counted.
                recorder.WriteFrame(file, new StreamFrame(new byte[] { 0, 0, 0, 1, 0x41, 9 }, 6, FrameType.Video_P, t.AddMilliseconds(-40)));
                recorder.WriteFrame(file, new StreamFrame(new byte[] { 0, 0, 0, 1, 0x65, 1 }, 6, FrameType.Video_I, t));
                recorder.WriteFrame(file, new StreamFrame(new byte[] { 0, 0, 0, 1, 0x41, 2 }, 6, FrameType.Video_P, t.AddMilliseconds(40)));
                recorder.CloseFile(file);

                // The test expects CloseFile to clear the stream reference on the WrittenFile as
                // well as finishing the file.
                Assert.Null(file.file);
                byte[] data = File.ReadAllBytes(path);
                int begSize = Marshal.SizeOf(typeof(DRAVINIA_FILE_HEAD_STORE_BEG));
                int frameHeadSize = Marshal.SizeOf(typeof(DRAVINIA_FRAME_HEAD_STORE));
                // The END part of the header is read at offset begSize, right after the BEG part,
                // so the test relies on the header being stored as BEG followed by END.
                var end = ReadStruct<DRAVINIA_FILE_HEAD_STORE_END>(data, begSize);
                Assert.Equal(2, end.videoFramesTotalCount);
                Assert.Equal(1, end.intraFramesTotalCount);
                Assert.Equal(t.AddMilliseconds(40), DateTime.FromBinary(end.last_video_frame_timestamp));
                int headerSize = Marshal.SizeOf(typeof(DRAVINIA_FILE_HEAD_STORE));
                // With the leading P-frame dropped, the frame data is the header, two frame heads
                // and two 6-byte payloads; the frame index must start right after them.
                Assert.Equal(headerSize + 2 * frameHeadSize + 6 + 6, end.frame_index_position);
                // The frame index must run exactly to the end of the file, so nothing may be
                // written after it.
                Assert.Equal(data.Length, end.frame_index_position + end.frame_index_length);

                var first = ReadStruct<DRAVINIA_FRAME_HEAD_STORE>(data, headerSize);
                Assert.Equal((short)FrameType.Video_I, first.frame_type);
                Assert.Equal(6, first.content_legth);
                // Byte 4 of the first stored payload is 0x65 only in the I-frame (the P-frames
                // have 0x41), which shows that the I-frame's content is the first one stored.
                Assert.Equal(0x65, data[headerSize + frameHeadSize + 4]);
            }
            finally
            {
                recorder.Dispose();
                File.Delete(path);
            }
        }

        [Fact]
        public void TwoRecordingsWithOnePrefixOpenedInOneSecondGetTwoFiles()
        {
            var camera = new Peldatro.BSSeries.Camera(null);
            camera.conString = new ConString { ip = "127.0.0.1" };
            camera.DeviceName = "Door";
            var recorder = new Peldatro.BSSeries.Recorder(camera);
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                // Waits until the current second is at most half gone, so that both OpenFile calls
                // very likely fall in the same wall-clock second, which is the case this test
                // targets.
                while (DateTime.Now.Millisecond > 500)
                    Thread.Sleep(10);
                WrittenFile first = recorder.OpenFile(dir, "rec", ContainerFormat.Dravinia);
                WrittenFile second = recorder.OpenFile(dir, "rec", ContainerFormat.Dravinia);
                recorder.CloseFile(first);
                recorder.CloseFile(second);

                // Two files opened with one prefix in the same second must still get distinct
                // names, and both must exist after closing.
                Assert.NotEqual(first.fullFileName, second.fullFileName);
                Assert.True(File.Exists(first.fullFileName) && File.Exists(second.fullFileName));
            }
            finally
            {
                recorder.Dispose();
                // Cleanup errors are swallowed so that a failed delete cannot hide the test's own
                // result.
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        /// <summary>
        /// Pins the array so its address stays fixed while Marshal copies a T out of it at the byte
        /// offset. The caller must make sure that offset plus the struct size fits inside the
        /// array.
        /// </summary>
        private static T ReadStruct<T>(byte[] data, int offset)
        {
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try { return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject() + offset, typeof(T)); }
            finally { handle.Free(); }
        }

        [Fact]
        public void AreasStayInsideTheGridUnderTheCountAndApartUnlessIntersectionIsAllowed()
        {
            // The grid is 22 columns by 18 rows and holds at most two areas, which the checks
            // below test one rule at a time.
            var config = new MotionDetectorConfig { MonitoredColumnCount = 22, MonitoredRowCount = 18, MonitoredAreaMaxCount = 2 };
            Assert.True(config.CanAddArea(new Rectangle(0, 0, 10, 10)));
            // Columns 15 to 25 pass the right edge at 22, so the area is outside the grid and
            // rejected.
            Assert.False(config.CanAddArea(new Rectangle(15, 10, 10, 5)));
            // A zero-width area is rejected even though it lies inside the grid.
            Assert.False(config.CanAddArea(new Rectangle(3, 3, 0, 4)));

            config.MonitoredAreas.Add(new MonitoredArea { Bounds = new Rectangle(0, 0, 10, 10), Sensitivity = 50 });
            // The new area (5,5)-(15,15) overlaps the stored (0,0)-(10,10), so it is rejected
            // until IsAreaIntersectPossible allows overlap.
            Assert.False(config.CanAddArea(new Rectangle(5, 5, 10, 10)));
            config.IsAreaIntersectPossible = true;
            Assert.True(config.CanAddArea(new Rectangle(5, 5, 10, 10)));

            config.MonitoredAreas.Add(new MonitoredArea { Bounds = new Rectangle(12, 0, 5, 5) });
            // The area (18,10)-(20,12) fits inside the grid and overlaps nothing, so it is refused
            // only because two areas are already stored.
            Assert.False(config.CanAddArea(new Rectangle(18, 10, 2, 2)));

            // Changing a sensitivity on the clone leaves the original at 50, so Clone must copy
            // the areas rather than share them. The second area must still compare equal to its
            // copy.
            var copy = (MotionDetectorConfig)config.Clone();
            copy.MonitoredAreas[0].Sensitivity = 10;
            Assert.Equal(50, config.MonitoredAreas[0].Sensitivity);
            Assert.Equal(config.MonitoredAreas[1], copy.MonitoredAreas[1]);
        }

        // An N camera gives no motion configuration: the list holds one null entry, which "Detector on" leaves alone.
        [Fact]
        public void DetectorOnLeavesAMissingConfigurationAlone()
        {
            // Finds the only check box inside a FlowLayoutPanel and ticks it; the test passes as
            // long as this throws nothing with the null entry.
            using (var form = new ConfigForm { ConfigList = new List<MotionDetectorConfig> { null } })
                form.Controls.OfType<System.Windows.Forms.FlowLayoutPanel>().SelectMany(p => p.Controls.OfType<System.Windows.Forms.CheckBox>()).Single().Checked = true;
        }

        [Fact]
        public void DetectorScheduleHoldsEveryPeriodAndItsOldNamesAreTheScheduleTaskValues()
        {
            var config = new MotionDetectorConfig();
            // A new config holds one task per monitored period, and none of them is in use.
            Assert.Equal(MotionDetectorConfig.MONITORED_PERIODS_COUNT, config.WeeklySchedule.Count);
            Assert.All(config.WeeklySchedule.Values, task => Assert.False(task.IsUsed));

            var day = (MotionDetectorDaySchedule)config.WeeklySchedule[2];
            day.IsUsed = true;
            day.BeginTime = new DateTime(2000, 1, 1, 8, 0, 0);
            day.EndTime = new DateTime(2000, 1, 1, 18, 0, 0);

            // DOW 2 is Wednesday; 2024-05-01 is a Wednesday.
            Assert.Same(day, ScheduleTask.FindFirstSheduleTask(new DateTime(2024, 5, 1, 9, 0, 0), config.WeeklySchedule.Values));
            // 19:00 falls after the 08:00 to 18:00 window, so no task matches.
            Assert.Null(ScheduleTask.FindFirstSheduleTask(new DateTime(2024, 5, 1, 19, 0, 0), config.WeeklySchedule.Values));
            // Thursday has no task in use, so the search returns null.
            Assert.Null(ScheduleTask.FindFirstSheduleTask(new DateTime(2024, 5, 2, 9, 0, 0), config.WeeklySchedule.Values));
        }

        [Fact]
        public void CamScheduleFillsEmptyDaysFromEverydayAndThenWithAnInactiveInterval()
        {
            var schedule = new CamSchedule();
            var start = new DateTime(1, 1, 1, 8, 0, 0);
            // Everyday runs from 08:00 plus 16 hours, which reaches midnight and prints as 24:00
            // below.
            schedule.Everyday.Add(new ScheduleElement(start, start.AddHours(16), true));
            schedule.Monday.Add(new ScheduleElement(start, start.AddHours(2), true));

            schedule.FillEveryday();
            // Monday keeps only its own interval, so FillEveryday fills only days that have none.
            Assert.Single(schedule.Monday);
            Assert.Equal(start.AddHours(16), schedule.Sunday[0].Finish);
            // Sunday gets a copy of the Everyday interval, not the same object, so editing one day
            // cannot change another.
            Assert.NotSame(schedule.Everyday[0], schedule.Sunday[0]);
            // One interval used on Sunday leaves DayIntervalsMax - 1 free slots.
            Assert.Equal(CamSchedule.DayIntervalsMax - 1, schedule.leftSunday);

            var empty = new CamSchedule();
            empty.FillAllDays();
            Assert.False(empty.Friday.Single().Active);
            // The first field is Everyday, which is empty here; then each of the seven days holds
            // one inactive interval, which prints as none.
            Assert.Equal(";none;none;none;none;none;none;none", empty.ToString());
            // Field two is Monday's own 08:00-10:00 interval; every other day shows the copied
            // Everyday interval.
            Assert.Equal("08:00-24:00;08:00-10:00;08:00-24:00;08:00-24:00;08:00-24:00;08:00-24:00;08:00-24:00;08:00-24:00", schedule.ToString());
        }

        [Fact]
        public void StoppingAJointlyUsedListenerCanBeCancelledAndTheWorkerRunsUntilStopped()
        {
            var listener = new CountingListener(new ConString { ip = "127.0.0.1" });
            int users = 2;
            // Two users share the listener: each Stopped command takes away one user, and the stop
            // is cancelled while any user remains.
            listener.CausedCommand += (s, status, e) =>
            {
                if (status == CommandStatus.Stopped) users--;
                e.Cancel = users > 0;
            };
            listener.Start();
            Assert.True(listener.Running.WaitOne(5000));

            // First stop: users falls to 1, the stop is cancelled and the listener keeps running.
            listener.Stop();
            Assert.True(listener.IsRunning);
            // Second stop: users falls to 0, so the stop goes through, isRunning turns false and
            // the worker loop ends.
            listener.Stop();
            Assert.False(listener.IsRunning);
            Assert.True(listener.Finished.WaitOne(5000));
        }

        /// <summary>
        /// A listener whose worker only reports that it started, spins on isRunning, and reports
        /// when the loop ends, so the test can watch the stop flag work.
        /// </summary>
        private class CountingListener : AlarmListener
        {
            public readonly ManualResetEvent Running = new ManualResetEvent(false);
            public readonly ManualResetEvent Finished = new ManualResetEvent(false);

            public CountingListener(ConString conString) : base(conString) { }

            public bool IsRunning => isRunning;

            protected override void WorkerThread()
            {
                Running.Set();
                while (isRunning)
                    Thread.Sleep(10);
                Finished.Set();
            }
        }

        [Fact]
        public void JointUseElementCountsItsSourcesAndPassesMessagesAsAnArray()
        {
            // The element's events are logged so the test can check the order of registration
            // states and the message payload.
            var element = new JointUseElement();
            var states = new List<RegistrationState>();
            object[] received = null;
            element.RegStateElementChanged += (s, e) => states.Add(e.State);
            element.ReceiveMessages += (s, e) => received = (object[])e.Parameters;

            var source = new object();
            Assert.True(element.RegElement(source));
            // Registering the same source twice returns false and does not add a second count.
            Assert.False(element.RegElement(source));
            Assert.Equal(1, element.CountElements);
            element.SendMessage(source, "Reconnect");
            // A single string message must arrive wrapped as a one-element object array.
            Assert.Equal(new object[] { "Reconnect" }, received);
            Assert.True(element.UnregElement(source));
            Assert.Equal(2, states.Count);
            Assert.Equal(RegistrationState.Registration, states[0]);
            Assert.Equal(RegistrationState.Unregistration, states[1]);
        }

        /// <summary>
        /// Builds 320 bytes of 16-bit little-endian PCM, which is 160 samples alternating
        /// +amplitude and -amplitude. The test i % 4 == 0 picks every second sample, because i
        /// steps over bytes two at a time.
        /// </summary>
        private static BaseFrame Sound(DateTime time, short amplitude)
        {
            var content = new byte[320];
            for (int i = 0; i < content.Length; i += 2)
            {
                short sample = (short)(i % 4 == 0 ? amplitude : -amplitude);
                content[i] = (byte)sample;
                content[i + 1] = (byte)(sample >> 8);
            }
            return Frame(FrameType.Audio, time, content, StreamFormat.PCM);
        }

        [Fact]
        public void SoundAlarmStartsAfterTheOnDurationAboveTheThresholdAndEndsAfterTheOffDuration()
        {
            var detector = new AudioDetectorController
            {
                Settings = new AudioDetectorSettings { AutoThreshold = false, Threshold = 50, AlarmOnDuration = 500, AlarmOffDuration = 1000 }
            };
            var alarms = new List<bool>();
            var levels = new List<double>();
            detector.AudioDetectionAlarm += (s, e) => alarms.Add(e.IsAlarmOn);
            detector.AudioDetectorSignalGet += (s, e) => levels.Add(e.Level);
            var t = new DateTime(2024, 5, 1, 12, 0, 0);

            // Loud frames at 0 to 400 ms cover only 400 ms of the 500 ms on-duration, so no alarm
            // is raised yet.
            for (int ms = 0; ms <= 400; ms += 100)
                detector.ProcessFrame(Sound(t.AddMilliseconds(ms), 16384));
            Assert.Empty(alarms);
            // At 500 ms the loud run reaches the 500 ms on-duration and exactly one alarm-on is
            // raised.
            detector.ProcessFrame(Sound(t.AddMilliseconds(500), 16384));
            Assert.Equal(new[] { true }, alarms);
            // The test expects the first reported level for amplitude 16384 to lie between 80 and
            // 95.
            Assert.InRange(levels[0], 80, 95);

            // Silence starts at 600 ms; by 1500 ms only 900 ms of the 1000 ms off-duration has
            // passed, so the alarm stays on.
            for (int ms = 600; ms <= 1500; ms += 100)
                detector.ProcessFrame(Sound(t.AddMilliseconds(ms), 0));
            Assert.True(detector.IsAlarmOn);
            // At 1600 ms the silence reaches 1000 ms, so alarm-off is raised; silent frames report
            // level 0.
            detector.ProcessFrame(Sound(t.AddMilliseconds(1600), 0));
            Assert.Equal(new[] { true, false }, alarms);
            Assert.Equal(0, levels.Last());
        }

        [Fact]
        public void AutomaticThresholdFollowsTheBackgroundAndUndecodableSoundIsIgnored()
        {
            var detector = new AudioDetectorController
            {
                Settings = new AudioDetectorSettings { AutoThreshold = true, ThresholdBuffer = 20, AutoThresholdSensitivity = 80, AlarmOnDuration = 0 }
            };
            var alarms = new List<bool>();
            detector.AudioDetectionAlarm += (s, e) => alarms.Add(e.IsAlarmOn);
            var t = new DateTime(2024, 5, 1, 12, 0, 0);

            // A steady background, even a loud one, is no alarm.
            for (int i = 0; i < 20; i++)
                detector.ProcessFrame(Sound(t.AddMilliseconds(i * 100), 2000));
            Assert.Empty(alarms);
            // With the automatic threshold following the 2000-amplitude background, a jump to
            // 30000 triggers at once because the on-duration is 0.
            detector.ProcessFrame(Sound(t.AddMilliseconds(2000), 30000));
            Assert.Equal(new[] { true }, alarms);

            var aac = new AudioDetectorController();
            bool signalled = false;
            aac.AudioDetectorSignalGet += (s, e) => signalled = true;
            // An AAC audio frame and a video frame both raise no signal event, so only PCM audio
            // is measured.
            aac.ProcessFrame(Frame(FrameType.Audio, t, new byte[64], StreamFormat.AAC));
            aac.ProcessFrame(Frame(FrameType.Video_I, t, new byte[64], StreamFormat.PCM));
            Assert.False(signalled);
        }

        [Fact]
        public void WasherValuesTheCameraDoesNotSetTakeTheirDefaults()
        {
            var table = new DataTable();
            foreach (var column in new[] { "WID", "NumP", "washerDelay", "washerDuration", "washerQuanto", "washerInterval", "brushDelay", "brushDuration", "CHANNEL" })
                table.Columns.Add(column, typeof(int));
            table.Columns.Add("MACADDRESS");
            // The row sets washer duration 800 and brush delay 2000, but the test expects defaults
            // for both.
            DataRow row = table.Rows.Add(7, 3, 4000, 800, 3, 1500, 2000, 900, 1, "00-11-22-33-44-55");
            // The two option groups that open with false end in 500 and 3000. These are the
            // expected values in place of the row's 800 and 2000, while the other row values carry
            // through.
            var options = new WasherConfigurationOptions(
                true, 1, 100, 1, 1, true, 100, 10000, 100, 2500, false, 100, 10000, 100, 500,
                true, 1, 10, 1, 2, true, 100, 10000, 100, 1000, false, 100, 10000, 100, 3000, true, 100, 10000, 100, 1500);

            WasherConfiguration washer = WasherConfiguration.CreateWasherOptionsFromRow(row, options);

            Assert.Equal(4000, washer.WasherDelay);
            Assert.Equal(500, washer.WasherDuration);
            Assert.Equal(3000, washer.BrushDelay);
            Assert.Equal(900, washer.BrushDuration);
            Assert.Equal(1u, washer.CHANNEL);
            Assert.Equal("00-11-22-33-44-55", washer.MACADDRESS);
        }

        [Fact]
        public void RebootOfACameraThatIsNotConnectedGivesItsStatusBackAfterTheInterval()
        {
            using (var device = new BSSeriesDevice.Device())
            {
                var camera = new Peldatro.BSSeries.Camera();
                camera.conString = new ConString { ip = "127.0.0.1", port = (ushort)device.HttpPort, HttpPort = (ushort)device.HttpPort, login = "admin", password = "admin" };
                Assert.Equal(ConStatus.Disconnected, camera.status);

                // No device connection exists, so the reboot should put the camera in DoReconnect
                // only for about the 200 ms interval. The loop then waits at most 5 s for the
                // status to change back.
                camera.RebootCam(TimeSpan.FromMilliseconds(200));
                DateTime end = DateTime.Now.AddSeconds(5);
                while (camera.status == ConStatus.DoReconnect && DateTime.Now < end)
                    Thread.Sleep(50);

                Assert.Equal(ConStatus.Disconnected, camera.status);
            }
        }

        [Fact]
        public void ImageDialogWithoutAConnectedCameraKeepsItsInputsDisabledAndClosesQuietly()
        {
            // A null camera means nothing can be read, so the inputs and OK must stay disabled and
            // Close must not fail.
            using (var dialog = new ImageSettingsForm(null))
            {
                dialog.Show();
                Assert.False(dialog.Controls.Find("trackContrast", true)[0].Enabled);
                Assert.False(dialog.Controls.Find("numBrightnes", true)[0].Enabled);
                Assert.False(dialog.Controls.Find("btOk", true)[0].Enabled);
                dialog.Close();
            }
        }

        // The client's copy of a service's camera of that type, in the service's AppDomain.
        [Serializable]
        private class ClientsCopy
        {
            /// <summary>
            /// The fields are plain data, so the instance can be serialized and run in another
            /// domain.
            /// </summary>
            public CamType Type;
            public string Model;

            /// <summary>
            /// Creates the service-side camera, round-trips it through BinaryFormatter to get the
            /// client's copy, and disconnects and disposes only that copy.
            /// </summary>
            public void DisconnectAndDispose()
            {
                IAMCamera camera = Peldatro.CamManager.CamManager.CreateCam(Type, new ConString { ip = "127.0.0.1" }, Model);
                var stream = new MemoryStream();
                new BinaryFormatter().Serialize(stream, camera);
                stream.Position = 0;
                var copy = (BaseCamera)new BinaryFormatter().Deserialize(stream);
                copy.Disconnect();
                copy.Dispose();
            }
        }

        [Theory]
        [InlineData(CamType.NORMAL, null)]
        [InlineData(CamType.BS_SERIES, null)]
        [InlineData(CamType.N_SERIES, null)]
        [InlineData(CamType.NVR_Main, "bdr16v")]
        public void TheClientsCopyOfAServicesCameraDisconnectsAndDisposesWithNothingPublished(CamType type, string model)
        {
            // The test requires that the service log nothing while the copy is disconnected and
            // disposed.
            Assert.Null(ErrorHandlingTests.LogOfTheService(new ClientsCopy { Type = type, Model = model }.DisconnectAndDispose));
        }
    }
}
