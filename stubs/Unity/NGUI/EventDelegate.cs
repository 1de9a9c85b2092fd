// Stand-in for NGUI's EventDelegate and BetterList<T> (NGUI 3.x, global namespace): delegate lists that run their handlers.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// Serialized as in NGUI: a clone keeps its target+method delegates (remapped), not the ones made from C# delegates.
[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    public class Parameter
    {
        internal Type expectedType = typeof(void);
        /// <summary>
        /// Here value is only a stored object, whereas NGUI's Parameter can also read it from a
        /// field or property of a linked object.
        /// </summary>
        public object value { get; set; }
    }

    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    Callback mCallback;
    bool mRawDelegate, mCached;
    MethodInfo mMethod;
    ParameterInfo[] mParameterInfos;
    Parameter[] mParameters;
    [SerializeField] internal bool oneShot;

    public EventDelegate() { }
    public EventDelegate(Callback call) { Set(call); }
    public EventDelegate(MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

    public Parameter[] parameters { get { if (!mCached) Cache(); return mParameters; } }

    void Set(Callback call)
    {
        if (call == null) return;
        mCallback = call;
        mTarget = call.Target as MonoBehaviour;
        mRawDelegate = ReferenceEquals(mTarget, null);
        mMethodName = mRawDelegate ? null : call.Method.Name;
    }

    // A target+method delegate finds its method by name (private too, base classes too); `parameters` mirror its parameter list.
    void Cache()
    {
        mCached = true;
        if (mCallback != null || mRawDelegate || mTarget == null || string.IsNullOrEmpty(mMethodName)) return;
        for (Type type = mTarget.GetType(); type != null && mMethod == null; type = type.BaseType)
        {
            try { mMethod = type.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly); }
            catch (AmbiguousMatchException) { }
        }
        if (mMethod == null) { Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType()); return; }
        mParameterInfos = mMethod.GetParameters();
        if (mParameterInfos.Length == 0) return;
        mParameters = new Parameter[mParameterInfos.Length];
        for (int i = 0; i < mParameters.Length; ++i) mParameters[i] = new Parameter { expectedType = mParameterInfos[i].ParameterType };
    }

    private bool Execute()
    {
        if (!mCached) Cache();
        if (mCallback != null) { mCallback(); return true; }
        if (mMethod == null) return false;
        if (mParameters == null) { mMethod.Invoke(mTarget, null); return true; }
        object[] args = new object[mParameters.Length];
        for (int i = 0; i < args.Length; ++i) args[i] = mParameters[i].value;
        mMethod.Invoke(mTarget, args);
        for (int i = 0; i < args.Length; ++i) if (mParameterInfos[i].ParameterType.IsByRef) mParameters[i].value = args[i];
        return true;
    }

    public override bool Equals(object obj)
    {
        Callback cb = obj as Callback;
        if (cb != null) return cb.Equals(mCallback) || (!mRawDelegate && ReferenceEquals(mTarget, cb.Target) && mMethodName == cb.Method.Name);
        EventDelegate ed = obj as EventDelegate;
        return ed != null && (ed.mRawDelegate || mRawDelegate ? Equals(ed.mCallback, mCallback) : ReferenceEquals(mTarget, ed.mTarget) && mMethodName == ed.mMethodName);
    }

    public override int GetHashCode() { return 0; }

    // As in a device build of NGUI: a handler's exception is logged and the other handlers still run.
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count;)
        {
            EventDelegate del = list[i];
            if (del != null)
            {
                try { del.Execute(); }
                catch (Exception ex) { Debug.LogError(ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex); }
                if (i >= list.Count) break;
                if (list[i] != del) continue;
                if (del.oneShot) { list.RemoveAt(i); continue; }
            }
            ++i;
        }
    }

    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return null;
        EventDelegate del = new EventDelegate(callback);
        list.Clear();
        list.Add(del);
        return del;
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

    internal static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null) { Debug.LogWarning("Attempting to add a callback to a list that's null"); return null; }
        foreach (EventDelegate del in list) if (del != null && del.Equals(callback)) return del;
        EventDelegate ed = new EventDelegate(callback) { oneShot = oneShot };
        list.Add(ed);
        return ed;
    }

    public static void Add(List<EventDelegate> list, EventDelegate ev) { Add(list, ev, ev.oneShot); }

    // Adds a copy (sharing the parameters), skipping a delegate already in the list.
    internal static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
    {
        if (list == null) { Debug.LogWarning("Attempting to add a callback to a list that's null"); return; }
        foreach (EventDelegate del in list) if (del != null && del.Equals(ev)) return;
        EventDelegate copy = (EventDelegate)ev.MemberwiseClone();
        copy.oneShot = oneShot;
        list.Add(copy);
    }
}

public class BetterList<T>
{
    private T[] buffer = new T[0];
    private int size;

    public void Add(T item)
    {
        if (size == buffer.Length) Array.Resize(ref buffer, Math.Max(8, size * 2));
        buffer[size++] = item;
    }

    internal bool Remove(T item)
    {
        int i = Array.IndexOf(buffer, item, 0, size);
        if (i < 0) return false;
        --size;
        Array.Copy(buffer, i + 1, buffer, i, size - i);
        buffer[size] = default(T);
        return true;
    }
}
