// Stand-in for the game's server, in memory (not the real server's code): the console program that runs
// GameServer.Server on 127.0.0.1:PORT until standard input closes or it is killed (Ctrl+C).
// Usage: GameServer [PORT (default 8765)] [DATA (default data.json beside the program)]
using System;
using System.IO;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            string dataPath = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data.json");
            var server = new Server(dataPath);
            server.Start(port);
            Console.WriteLine("GameServer: listening on http://127.0.0.1:" + port + "/ with " + dataPath);
            while (Console.In.ReadLine() != null) { }
            server.Stop();
        }
    }
}
