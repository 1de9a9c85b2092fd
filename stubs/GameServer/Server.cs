// Stand-in for the game's server (not a rebuilt server): answers /api/<path> from <dataDir>/api/<path>.json and hosts the asset bundles.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace GameServer
{
    /// <summary>One request as received.</summary>
    public class RequestLogEntry
    {
        public string Method;
        public string Path;
        public string Query;   // without '?', "" when none
        public string Body;    // "" when none
        internal string[] AuthHeaders; // names of the cookie/auth headers present (not checked)

        public override string ToString()
        {
            return Method + " " + Path + (Query.Length > 0 ? "?" + Query : "") + (Body.Length > 0 ? " body=" + Body : "")
                + (AuthHeaders.Length > 0 ? " [" + string.Join(", ", AuthHeaders) + "]" : "");
        }
    }

    /// <summary>The server stand-in: HttpListener on 127.0.0.1:port.</summary>
    public class Server : IDisposable
    {
        private const string AssetBase = "/assetbundles/Android/";
        static readonly string[] AuthHeaderNames = { "Cookie", "App-auth", "Login-auth", "User-auth", "User-id", "App-version", "timestamp" };
        static readonly DateTimeOffset EntryTime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);

        readonly int Port;
        readonly string DataDir;
        readonly string BundleDir;
        public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }

        readonly List<RequestLogEntry> _log = new List<RequestLogEntry>();
        HttpListener _listener;
        Thread _thread;

        public Server(int port, string dataDir, string bundleDir)
        {
            Port = port;
            DataDir = Path.GetFullPath(dataDir);
            BundleDir = Path.GetFullPath(bundleDir);
        }

        /// <summary>A copy of the requests received so far, oldest first.</summary>
        public RequestLogEntry[] Requests { get { lock (_log) return _log.ToArray(); } }

        public void Start()
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            _thread = new Thread(Loop) { IsBackground = true, Name = "GameServer" };
            _thread.Start();
            Console.WriteLine("[GameServer] listening on " + BaseUrl + " data=" + DataDir + " bundles=" + BundleDir);
        }

        private void Stop()
        {
            if (_listener == null) return;
            _listener.Close();
            _thread.Join();
            _listener = null;
        }

        public void Dispose() { Stop(); }

        void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; } // listener closed
                try { Handle(ctx); }
                catch (Exception e) { Console.WriteLine("[GameServer] " + e); }
                finally { try { ctx.Response.Close(); } catch (Exception) { } }
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string path = Uri.UnescapeDataString(req.Url.AbsolutePath);
            string body;
            using (var r = new StreamReader(req.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
            var entry = new RequestLogEntry {
                Method = req.HttpMethod, Path = path, Query = req.Url.Query.TrimStart('?'), Body = body,
                AuthHeaders = AuthHeaderNames.Where(h => req.Headers[h] != null).ToArray()
            };
            lock (_log) _log.Add(entry);
            Console.WriteLine("[GameServer] " + entry);

            if (path.StartsWith("/api/"))
            {
                string file = Path.Combine(DataDir, path.TrimStart('/') + ".json");
                if (File.Exists(file))
                    Send(ctx, File.ReadAllBytes(file), "application/json; charset=utf-8");
                else
                    Send(ctx, Encoding.UTF8.GetBytes("{\"status\":0,\"result\":500,\"message\":\"not found\",\"alert\":{\"code\":500,\"message\":\"no data file for "
                        + path + "\"},\"data\":null}"), "application/json; charset=utf-8");
            }
            else if (path == AssetBase + "Android")
                Send(ctx, ManifestZip(), "application/octet-stream");
            else if (path == AssetBase + "AssetBundleInfo.tsv")
                Send(ctx, Encoding.UTF8.GetBytes(InfoTsv()), "text/tab-separated-values; charset=utf-8");
            else if (path.StartsWith(AssetBase) && path.Length > AssetBase.Length)
                Send(ctx, BundleZip(path.Substring(AssetBase.Length)), "application/octet-stream");
            else
            {
                ctx.Response.StatusCode = 404;
                Send(ctx, Encoding.UTF8.GetBytes("not found"), "text/plain");
            }
        }

        static void Send(HttpListenerContext ctx, byte[] bytes, string contentType)
        {
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        // ---- asset host ----

        /// <summary>Bundle names: every directory under the bundle dir whose name ends with ".unity3d", relative, '/'-separated, sorted.</summary>
        private string[] BundleNames()
        {
            if (!Directory.Exists(BundleDir)) return new string[0];
            return Directory.GetDirectories(BundleDir, "*.unity3d", SearchOption.AllDirectories)
                .Select(d => Path.GetRelativePath(BundleDir, d).Replace('\\', '/'))
                .OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        /// <summary>The zip of a bundle's folder (entries sorted, fixed timestamps); an empty zip when the folder is missing.</summary>
        private byte[] BundleZip(string bundleName)
        {
            string dir = Path.Combine(BundleDir, bundleName);
            var files = new List<KeyValuePair<string, byte[]>>();
            if (bundleName.EndsWith(".unity3d") && Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                {
                    string rel = Path.GetRelativePath(dir, f).Replace('\\', '/');
                    if (rel.Split('/').Reverse().Skip(1).Any(p => p.EndsWith(".unity3d"))) continue; // inside a nested bundle
                    files.Add(new KeyValuePair<string, byte[]>(rel, File.ReadAllBytes(f)));
                }
            return Zip(files);
        }

        /// <summary>The manifest bundle: entry "AssetBundleManifest", lines "name\thash\t" (no dependencies), joined by '\n'.</summary>
        private byte[] ManifestZip()
        {
            string text = string.Join("\n", BundleNames().Select(name => name + "\t" + Md5Hex(BundleZip(name)) + "\t"));
            return Zip(new List<KeyValuePair<string, byte[]>> {
                new KeyValuePair<string, byte[]>("AssetBundleManifest", Encoding.UTF8.GetBytes(text)) });
        }

        /// <summary>AssetBundleInfo.tsv: lines "name\tcrc\tfileSize\thash", joined by '\n'.</summary>
        public string InfoTsv()
        {
            return string.Join("\n", BundleNames().Select(name => {
                byte[] zip = BundleZip(name);
                return name + "\t" + Crc32(zip) + "\t" + zip.Length + "\t" + Md5Hex(zip);
            }));
        }

        static byte[] Zip(List<KeyValuePair<string, byte[]>> files)
        {
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                foreach (var f in files.OrderBy(f => f.Key, StringComparer.Ordinal))
                {
                    var e = zip.CreateEntry(f.Key, CompressionLevel.NoCompression);
                    e.LastWriteTime = EntryTime;
                    using (var s = e.Open()) s.Write(f.Value, 0, f.Value.Length);
                }
            return ms.ToArray();
        }

        private static string Md5Hex(byte[] bytes)
        {
            return Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant();
        }

        static uint[] _crcTable;

        /// <summary>CRC-32 (IEEE, reflected, polynomial 0xEDB88320).</summary>
        private static uint Crc32(byte[] bytes)
        {
            if (_crcTable == null)
            {
                var t = new uint[256];
                for (uint i = 0; i < 256; i++)
                {
                    uint c = i;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[i] = c;
                }
                _crcTable = t;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in bytes) crc = _crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }
    }
}
