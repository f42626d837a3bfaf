using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using BDRDevice;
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

        // The client's search dialog with the devices the service found, which reach it by value: a BD camera is taken
        // as it is, a BDR recorder by its channels.
        [Fact]
        public void SearchDialogReturnsTheFoundCameraAndTheRecordersChannels()
        {
            using (var bd = new BdCamera("admin", "admin"))
            using (var bdr = new BdrRecorder("Admin", "123456"))
            {
                IAMCamera camera = CamManager.CamManager.CreateCam(CamType.BD_SERIES, Address(bd.HttpPort));
                var recorderAddress = new ConString { ip = "127.0.0.1", port = (ushort)bdr.HttpPort, HttpPort = (ushort)bdr.HttpPort, channel = 1, login = "Admin", password = "123456" };
                IAMCamera recorder = CamManager.CamManager.CreateCam(CamType.NVR_Main, recorderAddress, "bdr16v");
                // as the service's search leaves them
                camera.Connect();
                camera.Disconnect();
                recorder.Connect();
                recorder.Disconnect();
                // the dialog shows the last search of this process instead of searching: none here
                ((System.Collections.IList)typeof(CamManager.CamManager).GetField("_lastFindedCamList",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
                using (var form = new SearchForm(SearchForm.defaultSearchTime, false, (found, used, time) =>
                    found.AddRange(new[] { camera, recorder }.Select(Copy))))
                {
                    form.Show();
                    Button ok = (Button)form.Controls.Find("btOk", true).Single();
                    for (DateTime end = DateTime.Now.AddSeconds(20); !ok.Enabled && DateTime.Now < end; Thread.Sleep(10))
                        Application.DoEvents();
                    ok.PerformClick();

                    Assert.Equal(new[] { "BD4330 0", "bdr16v 1", "bdr16v 2", "bdr16v 3", "bdr16v 4" },
                        form.CamList.Select(c => c.CamModel + " " + c.conString.channel).OrderBy(c => c));
                }
            }
        }

        // The client's add by address: ConForm takes the device the service creates, which reaches it by value, and hands
        // back a recorder by the channels it lists.
        [Fact]
        public void AddByAddressHandsBackTheRecordersChannels()
        {
            using (var bdr = new BdrRecorder("Admin", "123456"))
            using (var form = new ConForm(new ConString { ip = "127.0.0.1", port = (ushort)bdr.HttpPort, HttpPort = (ushort)bdr.HttpPort, login = "Admin", password = "123456" }))
            {
                form.CheckConnectionStringCallback = (address, cancel) => new UserMessage();
                form.CreateDeviceCallback = (address, cancel) =>
                {
                    // the service's device stays in the service: only its copy is in this process
                    using (IAMCamera device = IPRangeSearcher.CreateDevice(address))
                        return Copy(device);
                };
                form.Show();
                ((Button)form.Controls.Find("connectButton", true).Single()).PerformClick();
                Button ok = (Button)form.Controls.Find("okButton", true).Single();
                for (DateTime end = DateTime.Now.AddSeconds(30); !ok.Enabled && DateTime.Now < end; Thread.Sleep(10))
                    Application.DoEvents();

                Assert.Equal(new[] { "1 of 4", "2 of 4", "3 of 4", "4 of 4" },
                    form.DevicesByChannels.Select(c => c.conString.channel + " of " + c.ChannelNum));
            }
        }

        private static IAMCamera Copy(IAMCamera camera)
        {
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, camera);
                stream.Position = 0;
                return (IAMCamera)formatter.Deserialize(stream);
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
