// Runs the plain stand-in for the game's online server (see StandInServer).
// Usage: ServerStandIn [port] [application identifier]; the defaults match the game's CONFIG.
using System;
using System.Threading;

namespace ServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 12345;
            string app = args.Length > 1 ? args[1] : "00000000-0000-0000-0000-000000000000";
            StandInServer server = new StandInServer(app, port);
            server.Start();
            Console.WriteLine("Server stand-in listening on UDP port " + port + "; press Ctrl+C to stop.");
            bool stop = false;
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop = true; };
            while (!stop)
            {
                server.Pump();
                Thread.Sleep(5);
            }
            server.Shutdown();
        }
    }
}
