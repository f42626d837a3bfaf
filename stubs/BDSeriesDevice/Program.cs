// Stand-in BD-series camera, run on its own: mono BDSeriesDevice.exe [httpPort [rtspPort [searchPort [login [password]]]]].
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
                Console.WriteLine("BD-series stand-in: HTTP 127.0.0.1:{0}, RTSP 127.0.0.1:{1}, search UDP 127.0.0.1:{2}. Enter ends it.",
                    camera.HttpPort, camera.RtspPort, camera.SearchPort);
                Console.ReadLine();
            }
        }
    }
}
