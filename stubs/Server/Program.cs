// Stand-in of the mobile platform's server: console entry point. `dotnet run --project stubs/Server -- 8088` serves data/ on 127.0.0.1:8088.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace dornedex.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8088;
            string data = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else if (args[i] == "-h" || args[i] == "--help")
                {
                    Console.WriteLine("usage: Server [port] [--data <folder>]   (port 8088 by default; 0 = any free port)");
                    return 0;
                }
                else if (!int.TryParse(args[i], out port))
                {
                    Console.Error.WriteLine("not a port: " + args[i]);
                    return 2;
                }
            }

            using (var server = new StandInServer(data))
            {
                server.Output = Console.Out;
                int bound = server.Start(port);
                Console.WriteLine("Stand-in platform server for " + StandInServer.BaseUrl + " on http://127.0.0.1:" + bound + "/");
                Console.WriteLine("data: " + server.DataDirectory + "   apps: " + string.Join(", ", server.AppIds));
                Console.WriteLine("point the app at it with http_proxy=http://127.0.0.1:" + bound + "   (Ctrl+C stops)");

                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, ctx => { ctx.Cancel = true; stop.Set(); }))
                    stop.Wait();
            }
            return 0;
        }
    }
}
