// A STAND-IN, not the real thing: a small local replacement for the maker's web API, notification
// API and sync server, so that the library can be run and tested on this machine. Every answer is
// computed from the request and from what the stand-in keeps in memory.
using System;
using System.Threading;

namespace StandIn
{
    public static class Program
    {
        /// <summary>
        /// mono StandIn.exe http://localhost:5080/
        /// </summary>
        public static void Main(string[] args)
        {
            var server = new StandInServer();
            server.Start(args.Length > 0 ? args[0] : "http://localhost:5080/");
            Console.WriteLine("Stand-in server listening on " + server.Prefix);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
