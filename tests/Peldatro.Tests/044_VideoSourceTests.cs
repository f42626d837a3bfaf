/*
 * Checks the video-source types through their public members: a byte queue over unmanaged memory,
 * connection-string equality and address parsing, resolution parsing and naming, and event-type
 * texts. It also covers the static application event hub, value equality of options and overlays,
 * interval ordering, frame counting from time stamps and a capture dialog. Most tests build their
 * own objects. The AppEvents tests subscribe to static events, so they unsubscribe in finally
 * blocks to keep their handlers away from later tests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Peldatro.ApplicationLog;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    public class VideoSourceTests
    {
        /// <summary>
        /// Each call returns a fresh instance, so the equality test can change its clone without
        /// affecting any other test.
        /// </summary>
        private static ConString Camera()
        {
            return new ConString { ip = "192.168.0.20", port = 5000, HttpPort = 8080, login = "admin", password = "1", channel = 2 };
        }

        [Fact]
        public void ByteQueueHandsBackWhatWasWrittenInOrderAcrossPartialReads()
        {
            // One 8-byte unmanaged buffer is the source for both writes and the destination for
            // both reads. 8 is the total written, so the second read fits.
            IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
            try
            {
                // The queue is disposed by using before the finally block frees the buffer it was
                // fed from.
                using (var queue = new UnmanagedByteQueue())
                {
                    System.Runtime.InteropServices.Marshal.Copy(new byte[] { 1, 2, 3, 4, 5 }, 0, buffer, 5);
                    queue.Write(buffer, 5);
                    // This overwrites the start of the shared buffer. The final order 1..8 can
                    // only come out if the queue kept its own copy of the first five bytes.
                    System.Runtime.InteropServices.Marshal.Copy(new byte[] { 6, 7, 8 }, 0, buffer, 3);
                    queue.Write(buffer, 3);
                    var read = new byte[8];
                    // Asking for 3 of the 8 queued bytes returns exactly 3, leaving 4, 5, 6, 7, 8
                    // queued.
                    Assert.Equal(3, queue.Read(buffer, 3));
                    System.Runtime.InteropServices.Marshal.Copy(buffer, read, 0, 3);
                    // Asking for 8 when only 5 remain returns 5, so Read reports the count it
                    // actually delivered, not the size requested.
                    Assert.Equal(5, queue.Read(buffer, 8));
                    System.Runtime.InteropServices.Marshal.Copy(buffer, read, 3, 5);
                    Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, read);
                }
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
            }
        }

        [Fact]
        public void ConStringEqualityComparesEveryConnectionField()
        {
            ConString a = Camera();
            // The clone must match the original under ==, Equals and GetHashCode. Each later step
            // changes one field on a fresh clone to show that field takes part in equality.
            ConString copy = (ConString)a.Clone();
            Assert.True(a == copy);
            Assert.Equal(a.GetHashCode(), copy.GetHashCode());
            copy.password = "2";
            Assert.True(a != copy);
            // Re-cloning means only channel differs from the original, not password as well.
            copy = (ConString)a.Clone();
            copy.channel = 3;
            Assert.False(a.Equals(copy));
            // Comparing against null with == gives false rather than throwing.
            Assert.False(a == null);
            // A UrlConString with the same field values is still unequal, so the runtime type
            // takes part in equality.
            Assert.False(a.Equals(new UrlConString { Url = "192.168.0.20", port = 5000, HttpPort = 8080, login = "admin", password = "1", channel = 2 }));
        }

        [Fact]
        public void UrlConStringTakesTheHostOfTheUrlAndResolvesAnAddressWithoutDns()
        {
            // ip is the host part of Url, without the scheme, the URL's port 81 or the path. Host
            // pairs that ip with the port property (80), not with the URL's port.
            var url = new UrlConString { Url = "http://10.1.2.3:81/video", port = 80 };
            Assert.Equal("10.1.2.3", url.ip);
            Assert.Equal("10.1.2.3:80", url.Host);
            // A bare address with no scheme is taken as the ip directly.
            url.Url = "10.9.9.9";
            Assert.Equal("10.9.9.9", url.ip);
        }

        /// <summary>
        /// The cases sit on both sides of the edge of a private block and include a host name,
        /// which never counts as local.
        /// </summary>
        [Theory]
        [InlineData("192.168.1.5", true)]
        [InlineData("172.31.0.1", true)]
        [InlineData("172.32.0.1", false)]
        [InlineData("10.0.0.7", true)]
        [InlineData("203.0.113.9", false)]
        [InlineData("camera.example", false)]
        public void IsIPLocalKnowsThePrivateRanges(string ip, bool local)
        {
            Assert.Equal(local, ConString.IsIPLocal(ip));
            // The request timeout follows the same split: 2500 for local addresses and 5000 for
            // everything else, including a host name.
            Assert.Equal(local ? 2500 : 5000, NetworkTimeoutAggregator.Default.GetRequestTimeoutByIP(ip));
        }

        [Fact]
        public void VideoResolutionParsesItsRepresentationAndNamesTheTvSystemSizes()
        {
            // The text form is width x height, so "1280x720" gives those fields and equals the
            // two-int constructor's result.
            var resolution = new VideoResolution("1280x720");
            Assert.Equal(1280, resolution.Width);
            Assert.Equal(720, resolution.Height);
            Assert.True(resolution == new VideoResolution(1280, 720));
            Assert.Equal("720p", VideoResolution.GetNameByResolution(resolution));
            VideoResolution parsed;
            // An unparsable string fails TryParse, and the string constructor turns it into an
            // empty resolution rather than throwing.
            Assert.False(VideoResolution.TryParse("wide", out parsed));
            Assert.True(new VideoResolution("wide").IsEmpty);
            Assert.Equal(VideoResolution.UndefinedRepresentation, new VideoResolution().Representation);
            // Names match regardless of case ("d1", "D1"). Without a TV system, d1 resolves to
            // 704x576; with NTSC it resolves to 704x480.
            Assert.Equal("704x576", VideoResolution.GetResolutionByName("d1").Representation);
            Assert.Equal("704x480", VideoResolution.GetResolutionByName("D1", TVSystem.NTSC).Representation);
            // The reverse lookup also names the NTSC size d1, and a size with no name falls back
            // to its own representation, as 800x450 shows.
            Assert.Equal("d1", VideoResolution.GetNameByResolution(new VideoResolution(704, 480)));
            Assert.Equal("800x450", VideoResolution.GetNameByResolution(new VideoResolution(800, 450)));
        }

        [Fact]
        public void EventTypeTextsMapBackToTheirTypes()
        {
            // Every EventType must round-trip through its text, so no two values may share a text.
            foreach (EventType type in Enum.GetValues(typeof(EventType)))
                Assert.Equal(type, EnumToStr.StringToType(EnumToStr.TypeToString(type)));
            Assert.Equal(EventType.All, EnumToStr.StringToType("All event types"));
        }

        [Fact]
        public void AppEventHandlersRunOnceAndAFailingOneStopsTheRestWithoutThrowing()
        {
            var received = new List<string>();
            // record adds the event's Name to received, so the list shows how many times the
            // handlers ran.
            AppEvent record = e => received.Add(e.Name);
            AppEvent fail = e => { throw new InvalidOperationException(); };
            // The same delegate is subscribed twice, yet the assertion below expects one entry per
            // raise.
            AppEvents.AppEventOccur += record;
            AppEvents.AppEventOccur += record;
            try
            {
                var appEvent = new Event("started", EventType.Info, EventName.AppStart) { Param = "cam" };
                AppEvents.OnAppEvent(appEvent);
                Assert.Equal(new[] { EventName.AppStart }, received);
                // After fail joins and record is added again, the second raise adds no entry and
                // no exception escapes OnAppEvent.
                AppEvents.AppEventOccur += fail;
                AppEvents.AppEventOccur += record;
                AppEvents.OnAppEvent(appEvent);
                Assert.Single(received);
            }
            finally
            {
                // One removal of record is enough here, as the raise after the block confirms by
                // adding nothing.
                AppEvents.AppEventOccur -= record;
                AppEvents.AppEventOccur -= fail;
            }
            // With the handlers removed, this raise must not reach them.
            AppEvents.OnAppEvent(new Event("", EventType.Info, ""));
            Assert.Single(received);
        }

        [Fact]
        public void MinimizeHandlersAddedTwiceRunTwiceAndSettingsReachHandlersOnce()
        {
            int minimized = 0, changes = 0;
            object settings = null;
            AppMinimize onMinimize = () => minimized++;
            AppSettingsChanged onChanged = s => { settings = s; changes++; };
            // Unlike AppEventOccur, the minimize event keeps both subscriptions of one delegate,
            // so a single raise counts 2. The settings event still calls its handler only once.
            AppEvents.AppMinimizeEvent += onMinimize;
            AppEvents.AppMinimizeEvent += onMinimize;
            AppEvents.AppSettingsChanged += onChanged;
            AppEvents.AppSettingsChanged += onChanged;
            try
            {
                AppEvents.OnAppMinimizeEvent();
                AppEvents.OnAppSettingsChanged("new");
                Assert.Equal(2, minimized);
                Assert.Equal(1, changes);
                Assert.Equal("new", settings);
            }
            finally
            {
                // Minimize needs two removals to undo two subscriptions, but settings needs one.
                // The raise after the block checks that minimize is fully detached.
                AppEvents.AppMinimizeEvent -= onMinimize;
                AppEvents.AppMinimizeEvent -= onMinimize;
                AppEvents.AppSettingsChanged -= onChanged;
            }
            AppEvents.OnAppMinimizeEvent();
            Assert.Equal(2, minimized);
        }

        [Fact]
        public void UserOptionsWithSwappedNameAndPasswordAreDifferentAccounts()
        {
            // username and password are compared field by field, not as an unordered pair, so
            // swapping them gives a different account.
            var admin = new UserOptions { username = "admin", password = "guest", level = 1 };
            Assert.False(admin.Equals(new UserOptions { username = "guest", password = "admin", level = 1 }));
            Assert.True(admin.Equals(new UserOptions { username = "admin", password = "guest", level = 1 }));
        }

        [Fact]
        public void TextOverlaysWithTheSameFieldsAreEqualAndAnUntitledOneCompares()
        {
            // Clone must copy every field, because both Equals and the hash code are checked
            // against the original. Changing only the second argument breaks equality.
            var overlay = new TextOverlay("Hall", 2, true, true, true, false, false);
            Assert.True(overlay.Equals(overlay.Clone()));
            Assert.Equal(overlay.GetHashCode(), overlay.Clone().GetHashCode());
            Assert.False(overlay.Equals(new TextOverlay("Hall", 3, true, true, true, false, false)));
            // A null Title must not throw in Equals, whether the untitled overlay is the receiver
            // or is compared with a titled one. Two untitled overlays are equal.
            var untitled = new TextOverlay { Title = null };
            Assert.False(untitled.Equals(overlay));
            Assert.True(untitled.Equals(new TextOverlay { Title = null }));
        }

        [Fact]
        public void IntervalsStartingTogetherCompareByTheirEndsBothWays()
        {
            DateTime start = new DateTime(2024, 5, 14, 10, 0, 0);
            var shorter = new TimeSpanBound(start, start.AddMinutes(10));
            var longer = new TimeSpanBound(start, start.AddMinutes(30));
            // Both intervals start together, so the end decides. The shorter sorts after the
            // longer (1), and swapping the operands gives -1.
            Assert.Equal(1, shorter.CompareTo(longer));
            Assert.Equal(-1, longer.CompareTo(shorter));
        }

        // the frames counted for the next stamps of a 25 fps camera on a 90 kHz clock (3600 apart)
        private static uint Frames(TimeStampStatistic statistic, uint from, int count)
        {
            uint frames = 0;
            // Stamps run from from+3600 to from+3600*count, so count 25 spans one second. Callers
            // check the sum of the returned counts, not the number of calls.
            for (int i = 1; i <= count; i++)
                frames += statistic.GetCountFrames(from + (uint)(3600 * i), null);
            return frames;
        }

        [Fact]
        public void ARepeatedTimeStampCountsOneFrameAndTheRateHolds()
        {
            var statistic = new TimeStampStatistic(25);
            // This first stamp primes the statistic, so the next call has a previous stamp to
            // compare with.
            statistic.GetCountFrames(3600, null);
            // Repeating the previous stamp still counts one frame.
            Assert.Equal(1u, statistic.GetCountFrames(3600, null));
            // a second of frames, written at 30 fps (25 and 5 additional)
            Assert.InRange(Frames(statistic, 3600, 25), 28u, 31u);
            // 3600*26 is the last stamp Frames just produced (3600 + 25*3600), so this is another
            // repeat. It counts 1, and the next second stays in the same range.
            Assert.Equal(1u, statistic.GetCountFrames(3600 * 26, null));
            Assert.InRange(Frames(statistic, 3600 * 26, 25), 28u, 31u);
        }

        [Fact]
        public void NoMissedSecondsCountsAsOneAndTheRateHolds()
        {
            // With the second constructor argument at 0, a one-second run still lands in the 28-31
            // range.
            var statistic = new TimeStampStatistic(25, 0);
            statistic.GetCountFrames(3600, null);
            Assert.InRange(Frames(statistic, 3600, 25), 28u, 31u);
        }

        [Fact]
        public void ACapturedFrameCanBeClearedFromItsDialog()
        {
            using (var form = new FrameCaptureForm())
            {
                // Setting a bitmap and then null must leave Picture null. The form is disposed by
                // using.
                form.Picture = new Bitmap(64, 48);
                form.Picture = null;
                Assert.Null(form.Picture);
            }
        }
    }
}
