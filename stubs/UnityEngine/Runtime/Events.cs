// Stand-in for UnityEngine.Events: UnityEvent and UnityAction, invoking their persistent calls (kept on copies) and runtime listeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    internal class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] internal List<Delegate> listeners = new List<Delegate>();

        /// <summary>A call as a scene or prefab file holds it: the public method of that name on the target, taking the event's arguments.</summary>
        public void AddPersistentListener(Object target, string methodName) =>
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });

        protected void Add(Delegate d) => (listeners ??= new List<Delegate>()).Add(d);
        protected void Remove(Delegate d) => listeners?.Remove(d);

        protected void InvokePersistent(Type[] types, params object[] args)
        {
            foreach (var call in m_PersistentCalls.ToArray())
                if (call.target != null)
                    call.target.GetType().GetMethod(call.methodName, types)?.Invoke(call.target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// Unity's UnityEvent also has RemoveListener and RemoveAllListeners, but in this stub only
        /// UnityEvent&lt;T0, T1&gt; has RemoveListener, so a listener added through UnityEvent or
        /// UnityEvent&lt;T0&gt; cannot be removed through that class.
        /// </summary>
        public void AddListener(UnityAction call) => Add(call);
        public void Invoke()
        {
            InvokePersistent(Type.EmptyTypes);
            if (listeners == null) return;
            foreach (var d in listeners.ToArray()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new[] { typeof(T0) }, arg0);
            if (listeners == null) return;
            foreach (var d in listeners.ToArray()) ((UnityAction<T0>)d)(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokePersistent(new[] { typeof(T0), typeof(T1) }, arg0, arg1);
            if (listeners == null) return;
            foreach (var d in listeners.ToArray()) ((UnityAction<T0, T1>)d)(arg0, arg1);
        }
    }
}
