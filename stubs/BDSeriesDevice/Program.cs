// Stand-in BD-series camera, run on its own: mono BDSeriesDevice.exe [httpPort [rtspPort [searchPort [login [password]]]]].
// A line typed into it sets the motion and input alarm it names ("motion", "input", "motion input"; any other line clears
// them) on its event monitor; an empty line ends it.
using System;

namespace BDSeriesDevice
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            using (var camera = new BdCamera(args.Length > 3 ? args[3] : "admin", args.Length > 4 ? args[4] : "admin",
                args.Length > 0 ? int.Parse(args[0]) : 8080, args.Length > 1 ? int.Parse(args[1]) : 8554, args.Length > 2 ? int.Parse(args[2]) : 6666))
            {
                Console.WriteLine("BD-series stand-in: HTTP 127.0.0.1:{0}, RTSP 127.0.0.1:{1}, search UDP 127.0.0.1:{2}. "
                    + "A line sets the alarms it names (motion, input; none clears them); an empty line ends it.", camera.HttpPort, camera.RtspPort, camera.SearchPort);
                for (string line; !string.IsNullOrEmpty(line = Console.ReadLine());)
                {
                    camera.SendEvent("Motion:Level=" + (line.Contains("motion") ? "80;Triggered=1" : "0;Triggered=0"));
                    camera.SendEvent("IO:Status=" + (line.Contains("input") ? "1" : "0") + ";");
                }
            }
        }
    }
}
