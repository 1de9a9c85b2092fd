// Stand-in for a scene's layout (engine stand-in): blank placeholder objects for null serialized fields, missing components and children.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Placeholders
    {
        internal const int MaxDepth = 3;

        internal static bool CanAdd(Type t)
        {
            return typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters
                && t != typeof(Transform) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);
        }

        // Fills the null serialized fields of a component: UnityEngine.Object fields get placeholders, arrays/lists/strings empty values.
        internal static void Fill(Component comp, int depth)
        {
            Type type = comp.GetType();
            if (type.Namespace == "UnityEngine" && type.Assembly == typeof(Object).Assembly) return;
            foreach (var f in Cloner.SerializedFields(type))
            {
                Type ft = f.FieldType;
                object v = f.GetValue(comp);
                try
                {
                    if (typeof(Object).IsAssignableFrom(ft))
                    {
                        if ((v as Object) != null) continue;
                        // In Unity, an unassigned reference field stays null. Here it gets a
                        // matching component from a parent, or else a new placeholder child or
                        // blank asset, down to MaxDepth levels.
                        var ph = Holder(ft, comp.transform) ?? (depth >= MaxDepth ? null : Make(ft, f.Name, comp.transform, depth + 1));
                        if (ph != null) f.SetValue(comp, ph);
                    }
                    else if (v == null)
                    {
                        // As in Unity's serializer, null arrays, strings and lists become empty.
                        // Unlike it, a null field of a [Serializable] class type is left null here
                        // rather than created.
                        if (ft.IsArray) f.SetValue(comp, Array.CreateInstance(ft.GetElementType(), 0));
                        else if (ft == typeof(string)) f.SetValue(comp, "");
                        else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(comp, Activator.CreateInstance(ft));
                    }
                }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // A part's link to the object that holds it (e.g. Automation -> its VirtualBoard) points at that holder, as in the scene.
        static Component Holder(Type ft, Transform from)
        {
            if (!typeof(Component).IsAssignableFrom(ft) || ft.Assembly == typeof(Object).Assembly) return null;
            for (Transform t = from.m_Parent; t != null; t = t.m_Parent)
                foreach (var own in t.gameObject.m_Components) if (!own.m_Destroyed && ft.IsInstanceOfType(own)) return own;
            return null;
        }

        static Object Make(Type ft, string name, Transform parent, int depth)
        {
            if (ft == typeof(GameObject)) return NewChild(parent, name, depth, null).gameObject;
            if (ft == typeof(Transform)) return NewChild(parent, name, depth, null);
            if (typeof(Component).IsAssignableFrom(ft))
            {
                if (!CanAdd(ft)) return null;
                Component c = null;
                NewChild(parent, name, depth, go => c = go.AddComponent(ft));
                return c;
            }
            return Blank(ft, name);
        }

        // A placeholder child, built silently, then activated when its parent is live.
        static Transform NewChild(Transform parent, string name, int depth, Action<GameObject> build)
        {
            var go = new GameObject(name, true) { m_Placeholder = true, m_PlaceholderDepth = depth, m_IsAsset = parent.gameObject.m_IsAsset };
            go.m_Scene = parent.root.gameObject.m_Scene;
            go.m_Transform.SetParentCore(parent, false, false);
            build?.Invoke(go);
            if (parent.gameObject.m_ActiveCached) GameObject.ActivateTree(go);
            return go.m_Transform;
        }

        internal static Transform AddChild(Transform parent, string name) { return NewChild(parent, name, parent.gameObject.m_PlaceholderDepth + 1, null); }

        // A blank asset (Texture2D, Sprite, AudioClip, Material, ScriptableObject...) of the type asked.
        internal static Object Blank(Type t, string name)
        {
            if (t == typeof(GameObject)) return GameObject.CreateAsset(name);
            if (t == typeof(Texture)) t = typeof(Texture2D);
            if (t == typeof(Object) || t.IsAbstract || typeof(Component).IsAssignableFrom(t)) return null;
            try
            {
                var o = (Object)Activator.CreateInstance(t, true);
                o.name = name;
                return o;
            }
            catch (Exception) { return null; }
        }
    }
}
