/*
 * Exercises the UPnP camera search and the reading of a device description.
 * CameraFinderNew.AsyncFind must report its end exactly once when the search time runs out, and
 * never after Dispose. UPnPCameraInfo takes the address and port from the presentation URL, copies
 * the model and serial fields, and refuses a URL with no host.
 */
using System.Threading;
using Peldatro.UPnP;
using UPNPLib;
using Xunit;

namespace Peldatro.Tests
{
    public class UPnPTests
    {
        /// <summary>
        /// A device whose description fields can be set directly, so UPnPCameraInfo can be fed
        /// chosen values.
        /// </summary>
        private class Device : UPnPDevice
        {
            public string PresentationURL { get; set; }
            public string ModelName { get; set; }
            public string ModelNumber { get; set; }
            public string SerialNumber { get; set; }
        }

        [Fact]
        public void SearchReportsItsEndWhenTheSearchTimeIsUp()
        {
            using (var finder = new CameraFinderNew())
            {
                var ended = new ManualResetEvent(false);
                int completed = 0;
                finder.CameraSearchCompleted += () => Interlocked.Increment(ref completed);
                // The end is counted with Interlocked because it may be reported on a thread other
                // than the test's.
                finder.AsyncFind(null, false, 50, () => ended.Set());
                Assert.True(ended.WaitOne(5000));
                Assert.Equal(1, completed);
            }
        }

        [Fact]
        public void DisposedSearchReportsNoEnd()
        {
            var finder = new CameraFinderNew();
            var ended = new ManualResetEvent(false);
            finder.AsyncFind(null, false, 50, () => ended.Set());
            // The search is disposed straight after it starts, so the callback must not fire in
            // the next 300 ms.
            finder.Dispose();
            Assert.True(finder.IsDisposed);
            Assert.False(ended.WaitOne(300));
        }

        [Fact]
        public void DescriptionGivesAddressPortAndModelOfTheCamera()
        {
            var info = new UPnPCameraInfo(new Device { PresentationURL = "http://192.0.2.7:8080/index.html", ModelName = "IP camera", ModelNumber = "N1100", SerialNumber = "00AABBCCDDEE" });
            Assert.Equal("192.0.2.7", info.IPAddress);
            Assert.Equal(8080, info.Port);
            Assert.Equal("IP camera", info.ModelName);
            Assert.Equal("N1100", info.ModelNumber);
            Assert.Equal("00AABBCCDDEE", info.SerialNumber);
        }

        [Fact]
        public void UrlWithoutPortGivesPortZero()
        {
            // A URL without an explicit port gives 0, not the HTTP default of 80.
            Assert.Equal(0, new UPnPCameraInfo(new Device { PresentationURL = "http://192.0.2.7/" }).Port);
        }

        [Theory]
        [InlineData("/index.html")]
        [InlineData(null)]
        public void DescriptionWithoutHostIsRefused(string url)
        {
            // Both a relative URL and a null URL fail with an exception that names UPnP in its
            // message.
            var ex = Assert.Throws<UPnPGetCameraInfoException>(() => new UPnPCameraInfo(new Device { PresentationURL = url }));
            Assert.Contains("UPnP", ex.Message);
        }
    }
}
