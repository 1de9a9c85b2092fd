// Stand-in for UnityEngine.GameObject (engine stand-in; no rendering): components, activation, Find, messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true, m_ActiveCached, m_IsAsset, m_Placeholder, m_DontDestroyOnLoad, m_SceneRoot;
        internal int m_PlaceholderDepth;
        internal string m_Scene;
        [ThreadStatic] internal static GameObject s_Constructing;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool silent)
        {
            SetName(name ?? "");
            m_Scene = PlayerLoop.s_CreationScene;
            m_Transform = (Transform)AddComponentInternal(typeof(Transform), false);
            PlayerLoop.s_Objects.Add(this);
            m_ActiveCached = !silent && activeInHierarchy;
        }
        internal static GameObject CreateAsset(string name)
        {
            var go = new GameObject(name, true) { m_IsAsset = true, m_Placeholder = true };
            PlayerLoop.s_Objects.Remove(go);
            return go;
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return m_Transform; } }
        /// <summary>
        /// Any int is stored as the layer, while Unity accepts only 0 to 31 and reports an error
        /// for other values.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored as the tag, while Unity rejects, with an error, a tag that is not
        /// defined in the project.
        /// </summary>
        internal string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (!m_ActiveSelf || m_IsAsset || m_Destroyed) return false;
                Transform p = m_Transform.m_Parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            RefreshActive(this);
        }

        // Runs OnEnable/Awake or OnDisable on a subtree whose activeInHierarchy changed.
        internal static void RefreshActive(GameObject go)
        {
            if (go.m_Destroyed) return;
            bool now = go.activeInHierarchy;
            if (now == go.m_ActiveCached) return;
            go.m_ActiveCached = now;
            foreach (var c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                if (now)
                {
                    if (!go.activeInHierarchy) return;
                    PlayerLoop.AwakeAndEnable(mb);
                }
                else
                {
                    mb.StopAllCoroutines();
                    PlayerLoop.Disable(mb);
                }
            }
            foreach (var ch in go.m_Transform.m_Children.ToArray()) RefreshActive(ch.gameObject);
        }

        // After a clone or a scene root is built: Awake/OnEnable top-down on what is active.
        internal static void ActivateTree(GameObject go)
        {
            go.m_ActiveCached = go.activeInHierarchy;
            if (go.m_ActiveCached)
                foreach (var c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed && go.activeInHierarchy) PlayerLoop.AwakeAndEnable(mb);
            foreach (var ch in go.m_Transform.m_Children.ToArray()) ActivateTree(ch.gameObject);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        internal Component AddComponent(Type componentType)
        {
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            return AddComponentInternal(componentType, true);
        }

        internal Component AddComponentInternal(Type type, bool lifecycle)
        {
            if (type == typeof(Transform) && m_Transform != null) return m_Transform;
            var prev = s_Constructing;
            s_Constructing = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            finally { s_Constructing = prev; }
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour mb) PlayerLoop.s_Behaviours.Add(mb);
            if (lifecycle)
            {
                if (m_Placeholder) Placeholders.Fill(c, m_PlaceholderDepth);
                if (c is MonoBehaviour m2 && activeInHierarchy && m_ActiveCached) PlayerLoop.AwakeAndEnable(m2);
            }
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            // On a placeholder object, a missing component that Placeholders.CanAdd allows is
            // added and returned, so a lookup can create a component; Unity's GetComponent returns
            // null for a component the object lacks.
            if (m_Placeholder && Placeholders.CanAdd(type)) return AddComponent(type);
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (var c in m_Components)
                if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }
        /// <summary>
        /// Passes includeInactive as false, so an inactive object that is not an asset yields an
        /// empty array, while Unity's GetComponents returns the components whatever the active
        /// state.
        /// </summary>
        internal T[] GetComponents<T>() { var l = new List<T>(); Collect(this, typeof(T), l, false, false); return l.ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        internal T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        private Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var l = new List<Component>();
            Collect(this, type, l, true, includeInactive, true);
            if (l.Count > 0) return l[0];
            // When no match is found, this creates the component instead of returning null as
            // Unity does.
            if (m_Placeholder && Placeholders.CanAdd(type) && (includeInactive || activeInHierarchy || m_IsAsset)) return AddComponent(type);
            // A scene root stands in for the scene's layout: a panel the scene holds is a placeholder child.
            if (m_SceneRoot && Placeholders.CanAdd(type)) return Placeholders.AddChild(m_Transform, type.Name).gameObject.AddComponent(type);
            return null;
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); Collect(this, typeof(T), l, true, includeInactive); return l.ToArray(); }
        internal T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
        private Component GetComponentInParent(Type type)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!t.gameObject.activeInHierarchy && !m_IsAsset) continue;
                foreach (var c in t.gameObject.m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        static void Collect<T>(GameObject go, Type type, List<T> into, bool children, bool includeInactive, bool firstOnly = false)
        {
            if (!includeInactive && !go.activeInHierarchy && !go.m_IsAsset) return;
            foreach (var c in go.m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) { into.Add((T)(object)c); if (firstOnly) return; }
            if (!children) return;
            foreach (var ch in go.m_Transform.m_Children)
            {
                Collect(ch.gameObject, type, into, true, includeInactive, firstOnly);
                if (firstOnly && into.Count > 0) return;
            }
        }

        // ---- messages ----
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        internal void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        static bool Broadcast(GameObject go, string methodName, object value)
        {
            bool any = Deliver(go, methodName, value);
            foreach (var ch in go.m_Transform.m_Children.ToArray()) any |= Broadcast(ch.gameObject, methodName, value);
            return any;
        }
        static bool Deliver(GameObject go, string methodName, object value)
        {
            if (go.m_Destroyed || !go.activeInHierarchy) return false;
            bool any = false;
            foreach (var c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed || !(c is MonoBehaviour)) continue;
                var m = PlayerLoop.FindMessage(c.GetType(), methodName, value != null);
                if (m == null) continue;
                any = true;
                var ps = m.GetParameters();
                PlayerLoop.Invoke(c, m, ps.Length == 0 ? null : new[] { value ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
            }
            return any;
        }

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var go in PlayerLoop.s_Objects.ToArray())
                    if (!go.m_Destroyed && go.m_Transform.m_Parent == null && go.name == parts[0] && go.activeInHierarchy)
                    {
                        var t = go.m_Transform.Find(parts[1]);
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            foreach (var go in PlayerLoop.s_Objects.ToArray())
                if (!go.m_Destroyed && go.name == name && go.activeInHierarchy) return go;
            return null;
        }
    }
}
