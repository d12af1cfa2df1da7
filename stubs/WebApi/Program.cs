// Stand-in for the game's web service: runs the in-memory server from the command line.
using System;
using System.Collections.Generic;
using System.Threading;

namespace WebApi
{
    public static class Program
    {
        /// <summary>
        /// Usage: WebApi &lt;port&gt; [--admin NAME]...; serves until Ctrl+C or kill.
        /// </summary>
        public static int Main(string[] args)
        {
            List<string> adminNames = new List<string>();
            for (int i = 1; i + 1 < args.Length && args[i] == "--admin"; i += 2)
                adminNames.Add(args[i + 1]);
            if (args.Length == 0 || !int.TryParse(args[0], out int port) || args.Length != 1 + 2 * adminNames.Count)
            {
                Console.Error.WriteLine("Usage: WebApi <port> [--admin NAME]...");
                return 1;
            }

            WebApiServer server = new WebApiServer(port, adminNames);
            server.Start();
            Console.WriteLine($"Web service stand-in listening on {server.BaseAddress}");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
