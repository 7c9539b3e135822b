// Stand-in for the room server's process: runs RoomServer on 127.0.0.1 until Ctrl+C or "quit" on standard input.
// Port: the first argument, else the port of MS_SERVER ("127.0.0.1:7350" or "7350"), else 7350.
// Catalogue: the file named by MS_CATALOGUE, else catalogue.json beside the program. Admin passcode: MS_ADMIN_CODE (default 1234).
using System;
using System.Threading;

namespace MSServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? RoomServer.PortOf(args[0]) : RoomServer.PortOf(Environment.GetEnvironmentVariable("MS_SERVER"));
            string catalogue = Environment.GetEnvironmentVariable("MS_CATALOGUE") ?? RoomServer.DefaultCataloguePath;
            var server = new RoomServer(catalogue) { Log = s => Console.WriteLine("[MSServer] " + s) };
            server.Start(port);
            Console.WriteLine("[MSServer] catalogue: " + catalogue + "; Ctrl+C or 'quit' stops");
            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    if (line.Trim() == "quit") { done.Set(); return; }
            }) { IsBackground = true }.Start();
            done.Wait();
            server.Stop();
            return 0;
        }
    }
}
