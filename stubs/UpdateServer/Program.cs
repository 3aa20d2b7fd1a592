// Stand-in for the kiosk's update server, which is outside the program and not available here:
// starts UpdateServer on loopback from the command line and runs until Ctrl+C.
using System;
using System.IO;
using System.Threading;

namespace Stubs.UpdateServer
{
    public static class Program
    {
        /// <summary>
        /// UpdateServer [folder] [port] [apiKey] [path]; defaults: ./updates 8080 local-update-key /api/update,
        /// which match the shipped Res/RemoteUpdate.json.
        /// </summary>
        public static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "updates");
            int port = args.Length > 1 ? int.Parse(args[1]) : 8080;
            string apiKey = args.Length > 2 ? args[2] : "local-update-key";
            string path = args.Length > 3 ? args[3] : "/api/update";

            Directory.CreateDirectory(folder);
            var server = new UpdateServer(folder, apiKey, path);
            server.Start(port);
            Console.WriteLine($"Update check on http://127.0.0.1:{server.Port}{path}, installers from {folder}; Ctrl+C stops.");

            var stopped = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopped.Set();
            };
            stopped.Wait();
            server.Stop();
        }
    }
}
