// Stand-in for UnityEngine's assets: Resources, TextAsset, AssetBundle (zip archives), AssetBundleManifest, Hash128, Caching, art holders (engine stand-in).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal byte[] m_Bytes = new byte[0];
        public TextAsset() { }
        internal TextAsset(string name, byte[] bytes) { this.name = name; m_Bytes = bytes; }
        public string text { get { return Decode(m_Bytes); } }
        public override string ToString() { return text; }
        internal static string Decode(byte[] b)
        {
            if (b == null) return "";
            int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(b, skip, b.Length - skip);
        }
        internal static readonly string[] Extensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".tsv", ".html", ".htm", ".yaml" };
        internal static bool IsTextFile(string path) { return Array.IndexOf(Extensions, Path.GetExtension(path).ToLowerInvariant()) >= 0; }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        private static Object Load(string path, Type systemTypeInstance)
        {
            string key = path + "|" + systemTypeInstance.FullName;
            if (s_Cache.TryGetValue(key, out var hit) && hit != null) return hit;
            Object o = null;
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                string baseName = Path.Combine(PlayerLoop.DataPath, "Resources", path);
                foreach (var ext in TextAsset.Extensions)
                    if (File.Exists(baseName + ext)) { o = new TextAsset(Path.GetFileName(path), File.ReadAllBytes(baseName + ext)); break; }
            }
            // A type other than TextAsset that has no file gets a blank placeholder here, so Load
            // never gives null for it; Unity returns null for a path that holds no asset.
            if (o == null && systemTypeInstance != typeof(TextAsset))
                o = Placeholders.Blank(systemTypeInstance == typeof(Object) ? typeof(GameObject) : systemTypeInstance, Path.GetFileName(path));
            if (o != null) s_Cache[key] = o;
            return o;
        }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        private static ResourceRequest LoadAsync(string path, Type type) { return AsyncOperation.Done(new ResourceRequest { m_Asset = Load(path, type) }); }
        /// <summary>
        /// Unloads nothing and leaves the Load cache as it is; Unity frees assets that are no
        /// longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return AsyncOperation.Done(new AsyncOperation()); }
    }

    [Serializable]
    public struct Hash128
    {
        uint u0, u1, u2, u3;
        private Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3) { u0 = u32_0; u1 = u32_1; u2 = u32_2; u3 = u32_3; }
        public static Hash128 Parse(string hashString)
        {
            string s = (hashString ?? "").Trim().ToLowerInvariant();
            s = s.Length > 32 ? s.Substring(0, 32) : s.PadLeft(32, '0');
            uint P(int i) { uint v; return uint.TryParse(s.Substring(i * 8, 8), System.Globalization.NumberStyles.HexNumber, null, out v) ? v : 0u; }
            return new Hash128(P(0), P(1), P(2), P(3));
        }
        public override string ToString() { return u0.ToString("x8") + u1.ToString("x8") + u2.ToString("x8") + u3.ToString("x8"); }
        public static bool operator ==(Hash128 a, Hash128 b) { return a.u0 == b.u0 && a.u1 == b.u1 && a.u2 == b.u2 && a.u3 == b.u3; }
        public static bool operator !=(Hash128 a, Hash128 b) { return !(a == b); }
        public override bool Equals(object o) { return o is Hash128 h && this == h; }
        public override int GetHashCode() { return (int)(u0 ^ u1 ^ u2 ^ u3); }
    }

    // A bundle is a zip archive; each entry is an asset named by its file name.
    public class AssetBundle : Object
    {
        readonly List<KeyValuePair<string, byte[]>> m_Entries = new List<KeyValuePair<string, byte[]>>();
        readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>();

        internal static AssetBundle LoadFromMemory(byte[] binary) { return LoadFromMemory(binary, 0); }
        /// <summary>
        /// The crc argument is ignored, whereas Unity checks the data against a nonzero crc. The
        /// data is read as a zip archive, not in Unity's bundle format, and an archive that can't
        /// be read gives null after logging the error.
        /// </summary>
        private static AssetBundle LoadFromMemory(byte[] binary, uint crc)
        {
            if (binary == null) return null;
            var ab = new AssetBundle();
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
                    foreach (var e in zip.Entries)
                    {
                        if (e.FullName.EndsWith("/")) continue;
                        using (var s = e.Open()) using (var ms = new MemoryStream()) { s.CopyTo(ms); ab.m_Entries.Add(new KeyValuePair<string, byte[]>(e.FullName, ms.ToArray())); }
                    }
            }
            catch (InvalidDataException) { Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'."); return null; }
            return ab;
        }

        public string[] GetAllAssetNames() { var r = new string[m_Entries.Count]; for (int i = 0; i < r.Length; i++) r[i] = m_Entries[i].Key; return r; }

        string Find(string name)
        {
            if (name == null) return null;
            foreach (var kv in m_Entries)
                if (string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileName(kv.Key), name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(kv.Key), name, StringComparison.OrdinalIgnoreCase)) return kv.Key;
            return null;
        }
        byte[] Bytes(string entry) { foreach (var kv in m_Entries) if (kv.Key == entry) return kv.Value; return null; }

        private Object LoadAsset(string name, Type type)
        {
            string entry = Find(name);
            string key = (entry ?? name) + "|" + type.FullName;
            if (m_Loaded.TryGetValue(key, out var hit) && hit != null) return hit;
            Object o = null;
            string assetName = entry != null ? Path.GetFileNameWithoutExtension(entry) : name;
            if (entry != null && type == typeof(AssetBundleManifest)) o = AssetBundleManifest.Parse(TextAsset.Decode(Bytes(entry)));
            else if (entry != null && (type == typeof(TextAsset) || (type == typeof(Object) && TextAsset.IsTextFile(entry)))) o = new TextAsset(assetName, Bytes(entry));
            else if (type != typeof(TextAsset) && type != typeof(AssetBundleManifest))
                o = Placeholders.Blank(type == typeof(Object) ? GuessType(entry) : type, assetName);
            if (o != null) m_Loaded[key] = o;
            return o;
        }
        static Type GuessType(string entry)
        {
            switch (Path.GetExtension(entry ?? "").ToLowerInvariant())
            {
                case ".png": case ".jpg": case ".jpeg": case ".tga": case ".psd": return typeof(Texture2D);
                case ".wav": case ".mp3": case ".ogg": return typeof(AudioClip);
                case ".mat": return typeof(Material);
                default: return typeof(GameObject);
            }
        }
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { return AsyncOperation.Done(new AssetBundleRequest { m_Asset = LoadAsset(name, type) }); }
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var o in m_Loaded.Values) if (o != null) o.m_Destroyed = true;
            m_Loaded.Clear();
            m_Destroyed = true;
        }
    }

    // Text entry "AssetBundleManifest": one line per bundle "<bundleName>\t<hash>\t<dep1>,<dep2>".
    public class AssetBundleManifest : Object
    {
        readonly List<string> m_Names = new List<string>();
        readonly Dictionary<string, Hash128> m_Hashes = new Dictionary<string, Hash128>();
        readonly Dictionary<string, string[]> m_Deps = new Dictionary<string, string[]>();

        internal static AssetBundleManifest Parse(string text)
        {
            var m = new AssetBundleManifest { name = "AssetBundleManifest" };
            foreach (var raw in text.Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                if (line.Trim().Length == 0) continue;
                var cols = line.Split('\t');
                string n = cols[0].Trim();
                if (!m.m_Names.Contains(n)) m.m_Names.Add(n);
                m.m_Hashes[n] = Hash128.Parse(cols.Length > 1 ? cols[1] : "");
                m.m_Deps[n] = cols.Length > 2 ? Array.ConvertAll(Array.FindAll(cols[2].Split(','), d => d.Trim().Length > 0), d => d.Trim()) : new string[0];
            }
            return m;
        }
        public Hash128 GetAssetBundleHash(string assetBundleName) { return m_Hashes.TryGetValue(assetBundleName, out var h) ? h : new Hash128(); }
        private string[] GetDirectDependencies(string assetBundleName) { return m_Deps.TryGetValue(assetBundleName, out var d) ? (string[])d.Clone() : new string[0]; }
        public string[] GetAllDependencies(string assetBundleName)
        {
            var result = new List<string>(); var stack = new Stack<string>(GetDirectDependencies(assetBundleName));
            while (stack.Count > 0)
            {
                string d = stack.Pop();
                if (d == assetBundleName || result.Contains(d)) continue;
                result.Add(d);
                foreach (var dd in GetDirectDependencies(d)) stack.Push(dd);
            }
            return result.ToArray();
        }
    }

    public static class Caching
    {
        internal static string Folder { get { return Path.Combine(PlayerLoop.PersistentDataPath, "cache"); } }
        internal static string PathFor(string url, string version)
        {
            using (var sha = System.Security.Cryptography.SHA1.Create())
            {
                var h = sha.ComputeHash(Encoding.UTF8.GetBytes(url ?? ""));
                var sb = new StringBuilder(); foreach (var b in h) sb.Append(b.ToString("x2"));
                return Path.Combine(Folder, sb + "_" + version);
            }
        }
        public static bool IsVersionCached(string url, Hash128 hash) { return File.Exists(PathFor(url, hash.ToString())); }
        public static bool CleanCache()
        {
            try { if (Directory.Exists(Folder)) Directory.Delete(Folder, true); return true; }
            catch (IOException) { return false; }
        }
    }

    // ---- art holders (no rendering) ----
    public enum RenderTextureFormat { ARGB32 = 0 }
    public class Texture : Object
    {
        internal virtual int width { get; set; } = 2;
        internal virtual int height { get; set; } = 2;
    }
    public class Texture2D : Texture
    {
        public Texture2D() { }
        internal Texture2D(int width, int height) { this.width = width; this.height = height; }
    }
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
        /// <summary>
        /// Allocates nothing and always returns true; Unity creates the texture on the graphics
        /// device.
        /// </summary>
        public bool Create() { return true; }
    }
    public class AudioClip : Object
    {
    }
    public class Material : Object
    {
        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        public Material() { }
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; } = 3000;
        public void SetFloat(string name, float value) { m_Values[name] = value; }
    }
}
