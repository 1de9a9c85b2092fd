// Stand-in for UnityEngine.WWW (engine stand-in): real HTTP through HttpClient on a background task.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Runs each request on a thread-pool task through one shared HttpClient; the task fills the
    /// bytes and error string and then sets the done flag, which the coroutine wait and the getters
    /// read. Live tasks stay in s_InFlight until they finish.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        internal static readonly HashSet<Task> s_InFlight = new HashSet<Task>();

        readonly string m_Url;
        volatile bool m_Done;
        byte[] m_Bytes = new byte[0];
        string m_Error;
        AssetBundle m_Bundle;
        Texture2D m_Texture;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_Url = url;
            Track(Task.Run(() => Send(postData, headers, null)));
        }
        WWW(string url, string cacheFile) { m_Url = url; Track(Task.Run(() => Send(null, null, cacheFile))); }

        /// <summary>
        /// The crc argument is ignored in this stub, unlike Unity, which checks a nonzero CRC
        /// against the downloaded data.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc) { return new WWW(url, Caching.PathFor(url, hash.ToString())); }

        void Track(Task t)
        {
            lock (s_InFlight) s_InFlight.Add(t);
            t.ContinueWith(x => { lock (s_InFlight) s_InFlight.Remove(x); });
        }

        async Task Send(byte[] postData, Dictionary<string, string> headers, string cacheFile)
        {
            try
            {
                if (cacheFile != null && File.Exists(cacheFile)) { m_Bytes = File.ReadAllBytes(cacheFile); return; }
                var req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, m_Url);
                if (postData != null)
                {
                    req.Content = new ByteArrayContent(postData);
                    req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (headers != null)
                    foreach (var kv in headers)
                    {
                        if (string.Equals(kv.Key, "Content-Type", StringComparison.OrdinalIgnoreCase) && req.Content != null)
                        { req.Content.Headers.Remove("Content-Type"); req.Content.Headers.TryAddWithoutValidation("Content-Type", kv.Value); }
                        else if (!req.Headers.TryAddWithoutValidation(kv.Key, kv.Value) && req.Content != null) req.Content.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                    }
                using (var resp = await s_Client.SendAsync(req).ConfigureAwait(false))
                {
                    m_Bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if ((int)resp.StatusCode >= 400) m_Error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    else if (cacheFile != null)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
                        File.WriteAllBytes(cacheFile, m_Bytes);
                    }
                }
            }
            catch (Exception e)
            {
                var inner = e.InnerException ?? e;
                m_Error = e is TaskCanceledException ? "Request timeout" : inner.Message;
            }
            finally { m_Done = true; }
        }

        internal override bool keepWaiting { get { return !m_Done; } }
        public bool isDone { get { return m_Done; } }
        public string error { get { return m_Done ? m_Error : null; } }
        public string text { get { return m_Done ? TextAsset.Decode(m_Bytes) : ""; } }
        /// <summary>
        /// Here the texture is always a blank 2x2 named after the URL's file name, unlike Unity,
        /// which decodes the downloaded image.
        /// </summary>
        public Texture2D texture { get { return m_Texture ?? (m_Texture = new Texture2D(2, 2) { name = Path.GetFileName(m_Url ?? "") }); } }
        public AssetBundle assetBundle
        {
            get
            {
                if (m_Bundle == null && m_Done && m_Error == null) m_Bundle = AssetBundle.LoadFromMemory(m_Bytes);
                return m_Bundle;
            }
        }
        /// <summary>
        /// Dispose does nothing in this stub, unlike Unity, which aborts the download and releases
        /// it.
        /// </summary>
        public void Dispose() { }
    }
}
