using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using BDSeriesDevice;
using Peldatro.BDSeries;
using Peldatro.Camera;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    /// <summary>
    /// The camera object of each type, and the search of every family, through CamManager.
    /// </summary>
    public class CamManagerTests
    {
        /// <summary>
        /// Runs in a domain of the test folder without shadow copies, as in a program's folder, where the
        /// NVR provider finds the BDR driver and the B-series B900Cam its net client stand-in (stubs/HHNetClient).
        /// </summary>
        public class ProgramFolderCreate : MarshalByRefObject
        {
            /// <summary>
            /// Creates one camera per listed type at one address and describes each as class name
            /// and host, adding the stored model for recorder devices, or none when CreateCam
            /// returns null.
            /// </summary>
            public string[] Run()
            {
                var conString = new ConString { ip = "127.0.0.1", port = 8081, login = "admin", password = "admin" };
                return new[] { CamType.NORMAL, CamType.N_SERIES, CamType.b3000h, CamType.BD_SERIES, CamType.BS_SERIES, CamType.b2100p, CamType.NVR_Main, CamType.MJPEG }
                    .Select(type => CamManager.CamManager.CreateCam(type, conString, type == CamType.NVR_Main ? "bdr16v" : null))
                    .Select(cam => cam == null ? "none" : cam.GetType().FullName + " " + cam.conString.Host + (cam.type == CamType.BDRSeries ? " " + cam.CamModel : ""))
                    .ToArray();
            }
        }

        [Fact]
        public void CreateCamReturnsTheFamilysClassAtTheAddressForEachTypeAndTheRecorderWithItsStoredModel()
        {
            // The new domain uses this domain's base directory as its application base.
            AppDomain domain = AppDomain.CreateDomain("create", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                var create = (ProgramFolderCreate)domain.CreateInstanceAndUnwrap(typeof(ProgramFolderCreate).Assembly.FullName, typeof(ProgramFolderCreate).FullName);
                Assert.Equal(new[]
                {
                    "b900Cam.B900Cam 127.0.0.1:8081", "Peldatro.NSeries.Camera 127.0.0.1:8081", "Peldatro.NSeries.Camera 127.0.0.1:8081",
                    "Peldatro.BDSeries.Camera 127.0.0.1:8081", "Peldatro.BSSeries.Camera 127.0.0.1:8081", "Peldatro.BSSeries.Camera 127.0.0.1:8081",
                    "Peldatro.BDRSeries.Device 127.0.0.1:8081 bdr16v", "none"
                }, create.Run());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void SearchOnLoopbackFindsTheBdStandInAndEndsOnceEveryFamilyHasReported()
        {
            // The broadcast address and send port are static, so they are saved here and put back
            // in the finally block.
            string broadcast = BDSeriesConstant.broadCastAddress;
            int sendPort = BDSeriesConstant.sendPort;
            using (var device = new BdCamera("admin", "admin"))
            {
                try
                {
                    BDSeriesConstant.broadCastAddress = "127.0.0.1";
                    BDSeriesConstant.sendPort = device.SearchPort;
                    BDSeriesConstant.receivePort = 0;
                    BDSeriesConstant.CreateDefaultUDPClient();
                    device.ReplyPort = ((IPEndPoint)BDSeriesConstant.DefaultUdpClient.Client.LocalEndPoint).Port;

                    int ends = 0;
                    var ended = new ManualResetEvent(false);
                    // The end callback counts its calls. After the wait, the extra 500 ms sleep
                    // gives a second call time to arrive, and the test requires exactly one.
                    CamManager.CamManager.SearchAllCam(() => { Interlocked.Increment(ref ends); ended.Set(); }, 1500, null, new[] { IPAddress.Loopback });

                    Assert.True(ended.WaitOne(20000));
                    IAMCamera found = Assert.Single(CamManager.CamManager.LastFindedCamList);
                    Assert.IsType<BDSeries.Camera>(found);
                    Assert.Equal("127.0.0.1", found.conString.ip);
                    Assert.Equal(device.HttpPort, (int)found.conString.port);
                    Assert.Equal("0012AB34CD56", ToolsClass.MacAddressToString(found.MacAddress, ""));
                    Thread.Sleep(500);
                    Assert.Equal(1, ends);
                }
                finally
                {
                    BDSeriesConstant.broadCastAddress = broadcast;
                    BDSeriesConstant.sendPort = sendPort;
                }
            }
        }

        [Fact]
        public void CameraListWriteToADatabaseThatCannotBeMadeGivesTheUpdateErrorWithItsCause()
        {
            // the database's folder is a file
            string file = Path.GetTempFileName();
            try
            {
                // Using a temp file as the folder means the database cannot be created, and the
                // update exception must carry the create exception as its inner exception.
                var e = Assert.Throws<CamManager.CamInfoDataBaseUpdatingException>(() =>
                    CamManager.CameraListSerialization.WriteCameraInfoList(Path.Combine(file, "settings.fdb"), new DataTable()));
                Assert.IsType<DBManager.DataBaseCreateException>(e.InnerException);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
