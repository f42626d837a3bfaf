// Stand-in for a B-series camera (the device 001 b900Cam drives) on 127.0.0.1, for the part of it the driver
// reaches without the maker's native HHNET client library: its web server. It is the BS-series stand-in
// (stubs/BSSeriesDevice: the same `<name>_cgi?action=get|set&user=&pwd=` dialect, and the RTSP stream
// av{channel}_{profile}) with the B-series pages: systeminfo_cgi (devicemodel), motion_cgi, and
// /sysinfo.asp, the page the firmware versions are read from.
// Run: mono BSeriesDevice.exe [httpPort=8080] [rtspPort=554] [login=admin] [password=admin]
using System;
using System.Collections.Generic;
using System.Threading;
using BSSeriesDevice;

namespace BSeriesDevice
{
    public static class BSeriesCamera
    {
        public const string Model = "B2720", FirmwareVersion = "3.1.0.0.5.18", WebVersion = "2.1.5";

        public static Device Create(string login = "admin", string password = "admin", int httpPort = 0, int rtspPort = 0)
        {
            var device = new Device(login, password, httpPort, rtspPort);
            Page(device, "systeminfo_cgi", "softwareversion", FirmwareVersion, "devicemodel", Model, "hostname", Model, "channelnum", "1",
                "standard", "PAL", "deviceid", "1", "zenrorel", "0");
            Page(device, "motion_cgi", "MotionSwitch", "open", "Sensitivity", "3", "Time1Switch", "open", "Time1_BgnHour", "8",
                "Time1_BgnMinute", "0", "Time1_EndHour", "20", "Time1_EndMinute", "30");
            // the kernel version in the form of the older models and the web version in both forms (B1710 series: the WEB input)
            Page(device, "/sysinfo.asp", "document.outcfg_frm.sys_ver.value", "'" + FirmwareVersion + "';",
                "$s(\"page_ver\").value", "\"" + WebVersion + "\";", "<input name=\"WEB\" value", "\"" + WebVersion + "\" />");
            return device;
        }

        private static void Page(Device device, string name, params string[] pairs)
        {
            var page = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                page[pairs[i]] = pairs[i + 1];
            device.Pages[name] = page;
        }

        public static void Main(string[] args)
        {
            Func<int, string, string> arg = (i, def) => args.Length > i ? args[i] : def;
            var device = Create(arg(2, "admin"), arg(3, "admin"), int.Parse(arg(0, "8080")), int.Parse(arg(1, "554")));
            Console.WriteLine("B-series stand-in: HTTP 127.0.0.1:{0}, RTSP 127.0.0.1:{1}; Ctrl+C stops it.", device.HttpPort, device.RtspPort);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
