using System;
using b900Cam;
using BSeriesDevice;
using Peldatro.Camera;
using VideoSource;
using Xunit;
using Device = BSSeriesDevice.Device;

namespace Peldatro.Tests
{
    /// <summary>
    /// B900Cam logs on, reads its model and settings and takes video only through the maker's native HHNET
    /// client library (here stubs/HHNetClient, which reaches no device), so these tests run what the driver
    /// does over the web pages of the loopback B-series stand-in (stubs/BSeriesDevice).
    /// </summary>
    public class B900CamTests
    {
        private static ConString Address(Device device, string password = "admin")
        {
            return new ConString { ip = "127.0.0.1", port = 5000, HttpPort = (ushort)device.HttpPort, login = "admin", password = password };
        }

        [Fact]
        public void ConnectWithNoDeviceThrowsConnectParamsInvalidAndTheCameraIsCollected()
        {
            // Built as CamManager.CreateCam builds a NORMAL camera.
            B900Cam cam = new B900Cam(new ConString { ip = "127.0.0.1", port = 5000, login = "admin", password = "admin" }, null);
            Assert.Throws<CameraConnectParamsInvalidException>(() => cam.Connect());
            Assert.Equal(ConStatus.errConecting, cam.status);
            cam.Dispose();
            cam = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        [Fact]
        public void FirmwareVersionsAreReadFromTheWebPage()
        {
            using (Device device = BSeriesCamera.Create())
            {
                b900FirmwareVersion kernel, web;
                B900Cam.GetFirmwareVersionByWeb(Address(device), out kernel, out web);
                Assert.Equal(BSeriesCamera.FirmwareVersion, kernel.String);
                Assert.Equal(BSeriesCamera.WebVersion, web.String);
                Assert.Contains("GET /sysinfo.asp HTTP/1.1", device.Received());
            }
        }

        [Fact]
        public void B1710FirmwareTakesTheWebVersionFromTheWebInput()
        {
            using (Device device = BSeriesCamera.Create())
            {
                device.Pages["/sysinfo.asp"]["document.outcfg_frm.sys_ver.value"] = "'2.1.0.1.10.18';";
                device.Pages["/sysinfo.asp"]["$s(\"page_ver\").value"] = "\"9.9.9\";";
                b900FirmwareVersion kernel, web;
                B900Cam.GetFirmwareVersionByWeb(Address(device), out kernel, out web);
                Assert.Equal("2.1.0.1.10.18", kernel.String);
                Assert.Equal(BSeriesCamera.WebVersion, web.String);
            }
        }

        [Fact]
        public void RejectedLoginIsAGetFirmwareHttpException()
        {
            using (Device device = BSeriesCamera.Create())
            {
                b900FirmwareVersion kernel, web;
                Assert.Throws<GetFirmwareHttpException>(() => B900Cam.GetFirmwareVersionByWeb(Address(device, "wrong"), out kernel, out web));
            }
        }
    }
}
