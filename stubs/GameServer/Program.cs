// Console entry of the game's server stand-in: GameServer [--port N] [--data DIR] [--bundles DIR]
// (or env GAMESERVER_PORT, GAMESERVER_DATA, GAMESERVER_BUNDLES); runs until Ctrl+C / SIGTERM.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace GameServer
{
    internal static class Program
    {
        public static int Main(string[] args)
        {
            string port = Environment.GetEnvironmentVariable("GAMESERVER_PORT") ?? "18080";
            string data = Environment.GetEnvironmentVariable("GAMESERVER_DATA");
            string bundles = Environment.GetEnvironmentVariable("GAMESERVER_BUNDLES");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = args[i + 1]; break;
                    case "--data": data = args[i + 1]; break;
                    case "--bundles": bundles = args[i + 1]; break;
                    default: Console.Error.WriteLine("usage: GameServer [--port N] [--data DIR] [--bundles DIR]"); return 2;
                }
            }
            data = data ?? FindUp("stubs/GameServer/data", "data") ?? "data";
            bundles = bundles ?? FindUp(Path.Combine("Data", "bundle"), null) ?? Path.Combine("Data", "bundle");

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); }))
            using (var server = new Server(int.Parse(port), data, bundles))
            {
                server.Start();
                stop.Wait();
                Console.WriteLine("[GameServer] stopping");
            }
            return 0;
        }

        /// <summary>Walks up from the executable's folder and the current folder for <c>rel</c>
        /// (or for <c>besideCsproj</c> next to GameServer.csproj); null when none exists.</summary>
        static string FindUp(string rel, string besideCsproj)
        {
            foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    if (besideCsproj != null && File.Exists(Path.Combine(d.FullName, "GameServer.csproj"))
                        && Directory.Exists(Path.Combine(d.FullName, besideCsproj)))
                        return Path.Combine(d.FullName, besideCsproj);
                    if (Directory.Exists(Path.Combine(d.FullName, rel))) return Path.Combine(d.FullName, rel);
                }
            return null;
        }
    }
}
