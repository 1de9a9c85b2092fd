// Stand-in for Unity's player loop (engine stand-in): the host steps frames; Start/Update/coroutines/LateUpdate/OnGUI/destroy run here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private static float DeltaTime = 1f / 60f;
        /// <summary>Real seconds a frame may wait for WWW requests in flight before running coroutines (0 = don't wait).</summary>
        private static float NetworkWaitSeconds = 30f;

        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, double>> s_Destroy = new List<KeyValuePair<Object, double>>();
        static readonly List<Action> s_Loads = new List<Action>();
        internal static double s_Time, s_Unscaled;
        internal static float s_Delta, s_UnscaledDelta, s_TimeScale = 1f;
        internal static int s_Frame;
        static bool s_InEndOfFrame;
        internal static string s_ActiveScene = "Main", s_CreationScene = "Main";
        internal static readonly List<string> s_LoadedScenes = new List<string> { "Main" };
        static readonly Dictionary<string, Type> s_SceneTypes = new Dictionary<string, Type>();

        internal sealed class InvokeEntry { public MonoBehaviour owner; public string method; public float time, repeat; }

        // ---------------- host API ----------------
        public static void Step() { Step(DeltaTime); }
        public static void Step(float deltaTime)
        {
            s_Frame++;
            // The deltaTime is used as given. Unity caps Time.deltaTime at Time.maximumDeltaTime,
            // which this loop does not apply.
            s_UnscaledDelta = deltaTime; s_Delta = deltaTime * s_TimeScale;
            s_Time += s_Delta; s_Unscaled += deltaTime;
            var loads = s_Loads.ToArray(); s_Loads.Clear();
            foreach (var l in loads) Guard(l);
            if (loads.Length > 0) ResumeLoaded();  // as in Unity, a coroutine waiting on a scene load goes on as it completes: after the new objects' Awake, before their Start
            // Blocks the frame for up to NetworkWaitSeconds of real time while WWW requests are in
            // flight, so requests that finish within that time are done before coroutines run.
            // Unity does not stall a frame for network requests.
            WaitForNetwork();
            RunStarts();
            // This loop calls no FixedUpdate, which Unity runs on a fixed timestep before Update.
            foreach (var mb in s_Behaviours.ToArray())
                if (mb.m_Started && mb.isActiveAndEnabled) Call(mb, "Update");
            RunInvokes();
            RunCoroutines(false);
            foreach (var mb in s_Behaviours.ToArray())
                if (mb.m_Started && mb.isActiveAndEnabled) Call(mb, "LateUpdate");
            // OnGUI is called once per frame here, while Unity calls it for each GUI event,
            // usually several times a frame.
            foreach (var mb in s_Behaviours.ToArray())
                if (mb.m_Started && mb.isActiveAndEnabled) Call(mb, "OnGUI");
            s_InEndOfFrame = true;
            try { RunCoroutines(true); } finally { s_InEndOfFrame = false; }
            RunDestroys();
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_Objects.RemoveAll(o => o.m_Destroyed);
        }

        public static bool RunUntil(Func<bool> condition, float timeoutSeconds = 60f)
        {
            double start = s_Unscaled;
            while (true)
            {
                if (condition()) return true;
                if (s_Unscaled - start >= timeoutSeconds) return false;
                Step();
            }
        }

        public static void RunFor(float seconds)
        {
            double end = s_Unscaled + seconds;
            while (s_Unscaled < end - 1e-5f) Step();
        }

        public static void RegisterScene(string sceneName, Type rootType) { s_SceneTypes[sceneName] = rootType; }

        static string s_PersistentDataPath, s_DataPath;
        public static string PersistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    string b = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    if (string.IsNullOrEmpty(b)) b = Path.GetTempPath();
                    // Unity builds this path from the company and product names. Here it is a
                    // fixed folder under local application data, or under the temp folder when
                    // that is empty, and the getter creates it on each read.
                    s_PersistentDataPath = Path.Combine(b, "UnityStandIn", "persistent");
                }
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set { s_PersistentDataPath = value; }
        }
        public static string DataPath
        {
            get
            {
                if (s_DataPath != null) return s_DataPath;
                foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                    for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    {
                        string p = Path.Combine(d.FullName, "Data");
                        if (Directory.Exists(p)) return s_DataPath = p;
                    }
                // The path is found by walking up from the app's base folder, then from the
                // current folder, to the first directory holding a Data folder. A miss returns
                // Data under the current folder without caching it, unlike Unity's fixed game data
                // path.
                return Path.Combine(Directory.GetCurrentDirectory(), "Data");
            }
            set { s_DataPath = value; }
        }

        /// <summary>Makes an object as a scene file would: its components' null serialized fields get placeholders before Awake.</summary>
        public static GameObject CreateSceneObject(string name, params Type[] components)
        {
            var go = new GameObject(name, true);
            foreach (var t in components) go.AddComponent(t);
            foreach (var c in go.m_Components.ToArray()) if (!(c is Transform)) Placeholders.Fill(c, 0);
            GameObject.ActivateTree(go);
            return go;
        }

        public static void Reset()
        {
            foreach (var go in s_Objects.ToArray())
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyNow(go);
            s_Objects.Clear(); s_Behaviours.Clear(); s_Coroutines.Clear(); s_Invokes.Clear(); s_Destroy.Clear(); s_Loads.Clear();
            s_Time = s_Unscaled = 0; s_Delta = s_UnscaledDelta = 0f; s_TimeScale = 1f; s_Frame = 0;
            s_ActiveScene = s_CreationScene = "Main";
            s_LoadedScenes.Clear(); s_LoadedScenes.Add("Main");
            Resources.s_Cache.Clear();
        }

        // ---------------- lifecycle ----------------
        static readonly Dictionary<(Type, string, bool), MethodInfo> s_Methods = new Dictionary<(Type, string, bool), MethodInfo>();

        // A message method by name on the class or its bases, private too, with 0 or 1 parameter.
        internal static MethodInfo FindMessage(Type type, string name, bool preferArg)
        {
            var key = (type, name, preferArg);
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue(key, out var m)) return m;
                MethodInfo best = null;
                for (Type t = type; t != null && t != typeof(object) && best == null; t = t.BaseType)
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                        int n = mi.GetParameters().Length;
                        if (n > 1) continue;
                        if (best == null || (n == 1) == preferArg) best = mi;
                    }
                return s_Methods[key] = best;
            }
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        static void Guard(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        // Calls a parameterless message (Awake, Start, Update...); an IEnumerator Start runs as a coroutine.
        internal static void Call(MonoBehaviour mb, string name)
        {
            var m = FindMessage(mb.GetType(), name, false);
            if (m == null || m.GetParameters().Length != 0) return;
            var r = Invoke(mb, m, null);
            if (r is IEnumerator e && !mb.m_Destroyed && mb.gameObject.activeInHierarchy) StartRoutine(mb, e, name);
        }

        internal static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.m_Awoken) { mb.m_Awoken = true; Call(mb, "Awake"); }
            if (mb.m_Enabled && !mb.m_OnEnabled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.m_OnEnabled = true;
                Call(mb, "OnEnable");
            }
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_OnEnabled) return;
            mb.m_OnEnabled = false;
            Call(mb, "OnDisable");
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 16; pass++)
            {
                bool any = false;
                foreach (var mb in s_Behaviours.ToArray())
                {
                    if (mb.m_Started || !mb.m_Awoken || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true; any = true;
                    Call(mb, "Start");
                }
                if (!any) break;
            }
        }

        // ---------------- Invoke ----------------
        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_Invokes.Add(new InvokeEntry { owner = owner, method = method, time = (float)s_Time + Math.Max(0f, time), repeat = repeat });
        }

        static void RunInvokes()
        {
            foreach (var e in s_Invokes.ToArray())
            {
                if (e.owner == null) { s_Invokes.Remove(e); continue; }
                if (s_Time < e.time || !e.owner.gameObject.activeInHierarchy || !s_Invokes.Contains(e)) continue;
                if (e.repeat > 0f) e.time = (float)Math.Max(e.time + e.repeat, s_Time + 1e-6); else s_Invokes.Remove(e);
                var m = FindMessage(e.owner.GetType(), e.method, false);
                if (m == null) Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
                else Invoke(e.owner, m, m.GetParameters().Length == 0 ? null : new object[] { null });
            }
        }

        // ---------------- coroutines ----------------
        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string methodName, bool isImplicit = false)
        {
            var c = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName, m_Implicit = isImplicit };
            s_Coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            while (true)
            {
                if (c.m_Done) return;
                if (c.m_Owner == null || !c.m_Owner.gameObject.activeInHierarchy) { Kill(c); return; }
                c.m_Wait = Coroutine.Wait.None;
                bool more;
                try { more = c.m_Routine.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; }
                if (c.m_Done) return;
                if (!more) { Finish(c); return; }
                if (SetWait(c, c.m_Routine.Current)) return;
            }
        }

        // Returns true when the coroutine must wait; false when it may go on at once.
        static bool SetWait(Coroutine c, object y)
        {
            switch (y)
            {
                case WaitForEndOfFrame _:
                    c.m_Wait = Coroutine.Wait.EndOfFrame; c.m_ResumeFrame = s_InEndOfFrame ? s_Frame + 1 : s_Frame; return true;
                case WaitForSeconds w:
                    c.m_Wait = Coroutine.Wait.Time; c.m_ResumeTime = s_Time + w.m_Seconds; c.m_ResumeFrame = s_Frame + 1; return true;
                case Coroutine co:
                    if (co.m_Done) return false;
                    c.m_Wait = Coroutine.Wait.Child; c.m_Child = co; co.m_Waiters.Add(c); return true;
                case AsyncOperation op:
                    c.m_Wait = Coroutine.Wait.Async; c.m_Op = op; c.m_ResumeFrame = s_Frame + 1; return true;
                case IEnumerator e:
                    var child = StartRoutine(c.m_Owner, e, null, true);
                    if (child.m_Done) return false;
                    c.m_Wait = Coroutine.Wait.Child; c.m_Child = child; child.m_Waiters.Add(c); return true;
                default:
                    c.m_Wait = Coroutine.Wait.Frame; c.m_ResumeFrame = s_Frame + 1; return true;
            }
        }

        static void ResumeLoaded()
        {
            foreach (var c in s_Coroutines.ToArray())
                if (!c.m_Done && c.m_Wait == Coroutine.Wait.Async && c.m_Op.isDone && s_Frame >= c.m_ResumeFrame) Advance(c);
        }

        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            foreach (var w in c.m_Waiters.ToArray())
                if (!w.m_Done && w.m_Child == c) { w.m_Child = null; Advance(w); }
            c.m_Waiters.Clear();
        }

        static void Kill(Coroutine c)
        {
            if (c.m_Done) return;
            c.m_Done = true;
            if (c.m_Child != null && c.m_Child.m_Implicit) Kill(c.m_Child);
        }

        internal static void StopRoutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var c in s_Coroutines.ToArray())
                if (c.m_Owner == (object)owner && !c.m_Done && match(c)) Kill(c);
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                if (c.m_Owner == null || !c.m_Owner.gameObject.activeInHierarchy) { Kill(c); continue; }
                bool ready;
                switch (c.m_Wait)
                {
                    case Coroutine.Wait.Frame: ready = !endOfFrame && s_Frame >= c.m_ResumeFrame; break;
                    case Coroutine.Wait.Time: ready = !endOfFrame && s_Frame >= c.m_ResumeFrame && s_Time >= c.m_ResumeTime; break;
                    case Coroutine.Wait.Async: ready = !endOfFrame && s_Frame >= c.m_ResumeFrame && c.m_Op.isDone; break;
                    case Coroutine.Wait.EndOfFrame: ready = endOfFrame && s_Frame >= c.m_ResumeFrame; break;
                    default: ready = false; break;
                }
                if (ready) Advance(c);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        static void WaitForNetwork()
        {
            if (NetworkWaitSeconds <= 0f) return;
            Task[] tasks;
            lock (WWW.s_InFlight) tasks = new List<Task>(WWW.s_InFlight).ToArray();
            if (tasks.Length == 0) return;
            try { Task.WaitAll(tasks, TimeSpan.FromSeconds(NetworkWaitSeconds)); } catch (Exception) { }
        }

        // ---------------- destruction ----------------
        internal static void ScheduleDestroy(Object obj, float t) { s_Destroy.Add(new KeyValuePair<Object, double>(obj, s_Time + Math.Max(0f, t))); }

        static void RunDestroys()
        {
            for (int pass = 0; pass < 8 && s_Destroy.Count > 0; pass++)
            {
                bool any = false;
                foreach (var kv in s_Destroy.ToArray())
                {
                    if (kv.Value > s_Time) continue;
                    s_Destroy.Remove(kv); any = true;
                    if (kv.Key != null) Guard(() => DestroyNow(kv.Key));
                }
                if (!any) break;
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    var all = new List<GameObject>();
                    Collect(go, all);
                    foreach (var g in all)
                        foreach (var c in g.m_Components.ToArray())
                            if (c is MonoBehaviour mb) { StopRoutines(mb, x => true); Disable(mb); }
                    foreach (var g in all)
                        foreach (var c in g.m_Components.ToArray())
                            if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) Call(mb, "OnDestroy");
                    foreach (var g in all)
                    {
                        g.m_Destroyed = true; g.m_ActiveCached = false;
                        foreach (var c in g.m_Components) c.m_Destroyed = true;
                        s_Invokes.RemoveAll(i => i.owner != null && i.owner.m_GameObject == g);
                    }
                    if (go.m_Transform.m_Parent != null) go.m_Transform.m_Parent.m_Children.Remove(go.m_Transform);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component comp:
                    if (comp is MonoBehaviour m)
                    {
                        StopRoutines(m, x => true); Disable(m);
                        if (m.m_Awoken) Call(m, "OnDestroy");
                        s_Invokes.RemoveAll(i => i.owner == m);
                    }
                    comp.m_Destroyed = true;
                    comp.m_GameObject?.m_Components.Remove(comp);
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var ch in go.m_Transform.m_Children.ToArray()) if (!ch.m_Destroyed) Collect(ch.gameObject, into);
        }

        // ---------------- scenes ----------------
        internal static void QueueSceneLoad(string name, LoadSceneMode mode, AsyncOperation op)
        {
            s_Loads.Add(() =>
            {
                try { LoadSceneNow(name, mode); }
                finally { op?.Complete(); }
            });
        }

        static void LoadSceneNow(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in s_Objects.ToArray())
                    if (!go.m_Destroyed && go.m_Transform.m_Parent == null && !go.m_DontDestroyOnLoad && !go.m_IsAsset) DestroyNow(go);
                s_LoadedScenes.Clear();
                s_ActiveScene = name;
            }
            if (!s_LoadedScenes.Contains(name)) s_LoadedScenes.Add(name);
            Type type = FindSceneType(name);
            s_CreationScene = name;
            // A loaded scene is not read from a file. It is one root object named after the scene,
            // holding UIRoot and the MonoBehaviour type registered or found under that name, or no
            // components when there is no such type.
            try { CreateSceneObject(name, type == null ? new Type[0] : new[] { typeof(UIRoot), type }).m_SceneRoot = true; }  // each NGUI scene holds its UI Root
            finally { s_CreationScene = s_ActiveScene; }
            SceneManager.RaiseLoaded(name, mode);
        }

        internal static void UnloadSceneNow(string name)
        {
            foreach (var go in s_Objects.ToArray())
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && go.m_Scene == name && !go.m_DontDestroyOnLoad && !go.m_IsAsset) DestroyNow(go);
            s_LoadedScenes.Remove(name);
        }

        static Type FindSceneType(string name)
        {
            if (s_SceneTypes.TryGetValue(name, out var t)) return t;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (var ty in types)
                    if (ty != null && ty.Name == name && typeof(MonoBehaviour).IsAssignableFrom(ty) && !ty.IsAbstract && !ty.ContainsGenericParameters)
                        return s_SceneTypes[name] = ty;
            }
            return null;
        }
    }
}
