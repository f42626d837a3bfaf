// Stand-in for Microsoft SQL Server (see TdsServer): MSSQLServer <dataFolder> <login> <password> [port]
// serves the databases kept as SQLite files in dataFolder on 127.0.0.1:port (default 1433).
using System;
using System.Threading;

namespace MSSQLServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: MSSQLServer <dataFolder> <login> <password> [port]");
                return 2;
            }
            var server = new TdsServer(args[0], args[1], args[2], args.Length > 3 ? int.Parse(args[3]) : 1433);
            server.Start();
            Console.WriteLine("MSSQLServer listening on 127.0.0.1," + server.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
