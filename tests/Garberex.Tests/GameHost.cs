using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garberex.Tests
{
    /// <summary>
    /// One game run for a test: a fresh engine, a save folder and server data of its own, the server
    /// stand-in on a free port, and the game booted as start/ boots it.
    /// </summary>
    public sealed class GameHost : IDisposable
    {
        public static readonly string RepoRoot = FindRepoRoot();
        public readonly GameServer.Server Server;
        public readonly string DataDir;
        public readonly string SaveDir;

        public GameHost()
        {
            PlayerLoop.Reset();
            UnityEngine.Random.seed = 1;
            string root = Path.Combine(Path.GetTempPath(), "garberex-tests", Guid.NewGuid().ToString("N"));
            SaveDir = Path.Combine(root, "save");
            DataDir = Path.Combine(root, "data");
            CopyDir(Path.Combine(RepoRoot, "stubs", "GameServer", "data"), DataDir);
            PlayerLoop.PersistentDataPath = SaveDir;
            PlayerLoop.DataPath = Path.Combine(RepoRoot, "Data");
            Server = new GameServer.Server(FreePort(), DataDir, Path.Combine(RepoRoot, "Data", "bundle"));
            Server.Start();
            Garberex.Const.ConstConfig.API_SERVER_BASE_URL = Server.BaseUrl;
            Garberex.Const.ConstConfig.isForceToStageEnabled = false;
            Billing.Store.PayForTest(false);
            // A new process starts in drag mode; a test that chose tap mode must not leave it to the next.
            Garberex.Battle.Onboard.Koma.SetTapMode(false);
        }

        /// <summary>Writes the server's reply for an API path, e.g. Reply("api/startup/home", json).</summary>
        public void Reply(string apiPath, string json)
        {
            string file = Path.Combine(DataDir, apiPath.TrimStart('/') + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, json);
        }

        /// <summary>A reply in the client's response shape with the given result, data and status.</summary>
        public void Reply(string apiPath, int result, string data, int status = 0)
        {
            Reply(apiPath, "{\"status\":" + status + ",\"result\":" + result + ",\"message\":\"\",\"alert\":{\"code\":" + result
                + ",\"message\":\"alert " + result + "\"},\"data\":" + data + "}");
        }

        public GameServer.RequestLogEntry[] Requests(string path)
        {
            return Server.Requests.Where(r => r.Path == path).ToArray();
        }

        public void Boot() { Garberex.Start.Boot.StartGame(); }

        /// <summary>Boots and steps frames until the title has logged in.</summary>
        public void BootToLogin()
        {
            Boot();
            UntilScene<Garberex.Scene.TitleScene>();
            Until(() => Requests("/api/startup/login").Length == 1, "login");
        }

        /// <summary>Steps frames until the condition holds; fails the test on timeout.</summary>
        public static void Until(Func<bool> condition, string what, float seconds = 120f)
        {
            Assert.True(PlayerLoop.RunUntil(condition, seconds), "timed out waiting for " + what);
        }

        /// <summary>Steps frames until the scene root T is loaded, ready and appeared.</summary>
        public static T UntilScene<T>(float seconds = 120f) where T : Garberex.Scene.SceneRootBase
        {
            Until(() => Garberex.Scene.SceneLoader.Instance != null && !Garberex.Scene.SceneLoader.Instance.isLoading
                && UnityEngine.Object.FindObjectOfType<T>() != null, typeof(T).Name, seconds);
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        /// <summary>A tap, as NGUI's camera sends it.</summary>
        public static void Click(GameObject go) { go.SendMessage("OnClick"); }
        public static void Click(Component c) { Click(c.gameObject); }

        public void Dispose()
        {
            PlayerLoop.Reset();
            Server.Dispose();
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static void CopyDir(string from, string to)
        {
            foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string dest = Path.Combine(to, Path.GetRelativePath(from, f));
                Directory.CreateDirectory(Path.GetDirectoryName(dest));
                File.Copy(f, dest);
            }
        }

        static string FindRepoRoot([System.Runtime.CompilerServices.CallerFilePath] string source = "")
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(source) })
            {
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    if (File.Exists(Path.Combine(d.FullName, "Garberex.csproj"))) return d.FullName;
                }
            }
            throw new InvalidOperationException("repo root not found");
        }
    }
}
