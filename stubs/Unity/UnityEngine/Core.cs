// Stand-in for UnityEngine's static services: Time, Random, Debug, Application, SystemInfo, Screen, settings, attributes (engine stand-in).
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get { return PlayerLoop.s_Delta; } }
        internal static float unscaledDeltaTime { get { return PlayerLoop.s_UnscaledDelta; } }
        public static float time { get { return (float)PlayerLoop.s_Time; } }
        public static float unscaledTime { get { return (float)PlayerLoop.s_Unscaled; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    // Deterministic per seed: xorshift128 with its own seeding.
    public static class Random
    {
        static uint x, y, z, w;
        static int s_Seed;
        static Random() { InitState((int)DateTime.Now.Ticks); }
        private static void InitState(int seed)
        {
            s_Seed = seed;
            x = (uint)seed; y = x * 1812433253u + 1u; z = y * 1812433253u + 1u; w = z * 1812433253u + 1u;
        }
        public static int seed { get { return s_Seed; } set { InitState(value); } }
        static uint Next()
        {
            uint t = x ^ (x << 11); x = y; y = z; z = w;
            return w = w ^ (w >> 19) ^ t ^ (t >> 8);
        }
        public static float value { get { return (Next() & 0x7FFFFF) / 8388607f; } }
        public static float Range(float min, float max) { return min + (max - min) * value; }
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (max < min) return max + (int)(Next() % (uint)(min - max)) + 1;
            return min + (int)(Next() % (uint)(max - min));
        }
        public static Vector2 insideUnitCircle
        {
            get { float a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(value); return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r); }
        }
    }

    internal enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static bool isDebugBuild { get { return false; } }  // a release player
        static readonly object s_Lock = new object();
        internal static void Write(LogType type, string text)
        {
            string prefix = type == LogType.Log ? "" : "[" + type + "] ";
            lock (s_Lock) Console.WriteLine(prefix + text);
            Application.RaiseLog(text, type);
        }
        static string S(object o) { return o == null ? "Null" : o.ToString(); }
        public static void Log(object message) { Write(LogType.Log, S(message)); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, S(message)); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, S(message)); }
        public static void LogException(Exception exception) { Write(LogType.Exception, S(exception)); }
    }

    internal class UnityException : Exception
    {
        internal UnityException(string message) : base(message) { }
    }

    public static class Application
    {
        internal delegate void LogCallback(string condition, string stackTrace, LogType type);
        private static event LogCallback logMessageReceived;
        /// <summary>
        /// The stack trace passed to handlers is always empty here; Unity passes one.
        /// </summary>
        internal static void RaiseLog(string text, LogType type) { logMessageReceived?.Invoke(text, "", type); }

        public static string persistentDataPath { get { return PlayerLoop.PersistentDataPath; } }
        /// <summary>
        /// Only logs the address; Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
        public static int targetFrameRate { get; set; } = -1;
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return "Android OS (headless stand-in, " + Environment.OSVersion.VersionString + ")"; } }
        public static string deviceModel { get { return "Headless StandIn"; } }
        public static string deviceUniqueIdentifier
        {
            get
            {
                using (var md5 = System.Security.Cryptography.MD5.Create())
                {
                    var h = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                    var sb = new StringBuilder(); foreach (var b in h) sb.Append(b.ToString("x2"));
                    return sb.ToString();
                }
            }
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 640;
        public static int height { get; set; } = 1136;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public static class Profiler
    {
        public static int maxNumberOfSamplesPerFrame { get; set; }
    }

    public struct LayerMask
    {
        static readonly string[] s_Builtin = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
        static readonly System.Collections.Generic.Dictionary<string, int> s_Custom = new System.Collections.Generic.Dictionary<string, int>();
        // Unknown (project) layer names get stable numbers from 8 up.
        public static int NameToLayer(string layerName)
        {
            int i = Array.IndexOf(s_Builtin, layerName);
            if (i >= 0) return i;
            lock (s_Custom)
            {
                // Unity returns -1 for a layer name it does not know. Here every name gets a
                // layer: the first new name gets 8, and from the 24th new name on, all of them
                // share 31.
                if (!s_Custom.TryGetValue(layerName, out i)) s_Custom[layerName] = i = Math.Min(31, 8 + s_Custom.Count);
                return i;
            }
        }
    }

    // ---- attributes ----
    public sealed class SerializeField : Attribute { }
    public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class PropertyAttribute : Attribute { }
    public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
