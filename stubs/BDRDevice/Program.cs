// Stand-in BDR recorder, run on its own: mono BDRDevice.exe [httpPort [rtspPort [login [password [searchPort]]]]].
using System;

namespace BDRDevice
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            using (var recorder = new BdrRecorder(args.Length > 2 ? args[2] : "Admin", args.Length > 3 ? args[3] : "123456",
                args.Length > 0 ? int.Parse(args[0]) : 8080, args.Length > 1 ? int.Parse(args[1]) : 8554, args.Length > 4 ? int.Parse(args[4]) : 6666))
            {
                Console.WriteLine("BDR stand-in: HTTP 127.0.0.1:{0}, RTSP 127.0.0.1:{1}, search UDP {2}. Enter ends it.", recorder.HttpPort, recorder.RtspPort, recorder.SearchPort);
                Console.ReadLine();
            }
        }
    }
}
