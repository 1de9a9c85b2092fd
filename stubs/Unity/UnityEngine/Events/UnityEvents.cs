// Stand-in for UnityEngine.Events (engine stand-in): UnityAction delegates and UnityEvent listener lists.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    internal delegate void UnityAction<T0>(T0 arg0);
    internal delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        internal abstract void Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> m_Calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { m_Calls.Add(call); }
        internal override void Clear() { m_Calls.Clear(); }
        /// <summary>
        /// Calls only listeners added at runtime; Unity's Invoke also runs the persistent calls set
        /// up in the Inspector.
        /// </summary>
        public void Invoke() { foreach (var c in m_Calls.ToArray()) c(); }
    }
}
