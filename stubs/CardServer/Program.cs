// Stand-in for a Wi-Fi SD card (FlashAir or ezShare), which is not available here: serves a
// folder that holds the card's files over HTTP on 127.0.0.1 until Enter is pressed.
// Usage: CardServer <card folder> [port]
using System;

namespace CardServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new WifiCardServer(args[0]);
            server.Start(args.Length > 1 ? int.Parse(args[1]) : 0);
            Console.WriteLine($"Card {args[0]} served at {server.Url}; Enter stops it.");
            Console.ReadLine();
            server.Stop();
        }
    }
}
