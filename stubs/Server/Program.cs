// The stand-in server's command: `dotnet run --project stubs/Server -- <port>` (default 47800).
using System;
using System.Threading;

namespace IxvoNo.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 47800;
            var seedPath = args.Length > 1 ? args[1] : ServerState.DefaultSeedPath;
            using (var server = new StandInServer(ServerState.Load(seedPath)))
            {
                server.Start(port);
                Console.WriteLine($"IxvoNo stand-in server listening on 127.0.0.1:{server.Port}");
                Console.WriteLine($"its HTTPS certificate: {server.CertificatePath}");
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
                stop.Wait();
            }
        }
    }
}
