using System;
using System.Threading;
using BDSeriesDevice;
using BSSeriesDevice;
using Peldatro.Camera;
using Peldatro.CamSearch;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    /// <summary>
    /// The manual add of a device (IPRangeSearcher.CreateDevice, behind ConForm and the service's
    /// CreateDevice): the family is told from the device's HTTP replies, against the loopback stand-ins.
    /// </summary>
    public class CamSearchTests
    {
        private static ConString Address(int httpPort)
        {
            return new ConString { ip = "127.0.0.1", port = (ushort)httpPort, HttpPort = (ushort)httpPort, login = "admin", password = "admin" };
        }

        [Fact]
        public void NSeriesDeviceIsIdentifiedByItsUserListAndLeftDisconnected()
        {
            using (var device = new NSeriesDevice.NSeriesDevice("admin", "admin"))
            {
                IAMCamera camera = IPRangeSearcher.CreateDevice(Address(device.HttpPort));
                try
                {
                    Assert.IsType<NSeries.Camera>(camera);
                    Assert.Equal("N1000", camera.CamModel);
                    Assert.Equal("001122334455", ToolsClass.MacAddressToString(camera.MacAddress, ""));
                    Assert.NotEqual(ConStatus.Connected, camera.status);
                }
                finally
                {
                    camera.Dispose();
                }
            }
        }

        [Fact]
        public void BsSeriesDeviceWithFiveUsersIsIdentifiedAtItsOwnHttpPort()
        {
            using (var device = new Device())
            {
                IAMCamera camera = IPRangeSearcher.CreateDevice(Address(device.HttpPort));
                try
                {
                    Assert.IsType<BSSeries.Camera>(camera);
                    Assert.Equal("BS1114", camera.CamModel);
                }
                finally
                {
                    camera.Dispose();
                }
            }
        }

        [Fact]
        public void BdSeriesDeviceIsIdentifiedByItsBrandParameter()
        {
            using (var device = new BdCamera("admin", "admin"))
            {
                IAMCamera camera = IPRangeSearcher.CreateDevice(Address(device.HttpPort));
                try
                {
                    Assert.IsType<BDSeries.Camera>(camera);
                    Assert.Equal("BD4330", camera.CamModel);
                }
                finally
                {
                    if (camera != null)
                        camera.Dispose();
                }
            }
        }

        [Fact]
        public void WrongPasswordForABdSeriesDeviceEndsInSecondsWithNoCamera()
        {
            // the last try logs the B-series SDK on to the device's HTTP port, which takes the request and never answers
            using (var device = new BdCamera("admin", "admin"))
            {
                ConString address = Address(device.HttpPort);
                address.password = "wrong";
                IAMCamera camera = null;
                var creation = new Thread(() => camera = IPRangeSearcher.CreateDevice(address)) { IsBackground = true };
                creation.Start();
                Assert.True(creation.Join(TimeSpan.FromSeconds(30)), "CreateDevice still runs after 30 s");
                Assert.Null(camera);
            }
        }
    }
}
