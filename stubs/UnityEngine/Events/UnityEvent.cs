// Stand-in for the Unity engine: UnityEvent and UnityAction, the events of the UI components.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // A persistent call is what a scene file wires: a method of an object, which Instantiate points
        // at the copy. Runtime listeners (AddListener) are not copied, as in Unity.
        [Serializable]
        private sealed class PersistentCall
        {
            public Object target;
            public MethodInfo method;
            public object[] arguments;
        }

        private List<PersistentCall> m_PersistentCalls = new();
        private Delegate m_Calls;

        internal void AddPersistentCall(Object target, MethodInfo method, object[] arguments) =>
            m_PersistentCalls.Add(new PersistentCall { target = target, method = method, arguments = arguments });

        private protected void AddCall(Delegate call) => m_Calls = Delegate.Combine(m_Calls, call);

        private protected void RemoveCall(Delegate call)
        {
            if (m_Calls is null || call is null) return;
            Delegate kept = null;
            foreach (Delegate listener in m_Calls.GetInvocationList())
                if (!(listener.Target == call.Target && listener.Method == call.Method)) kept = Delegate.Combine(kept, listener);
            m_Calls = kept;
        }

        /// <summary>Removes the listeners added by code; the persistent ones stay, as in Unity.</summary>
        public void RemoveAllListeners() => m_Calls = null;

        // Persistent calls run first, then the runtime listeners in the order added. A listener whose
        // object is destroyed is skipped; an exception is logged and the rest still run.
        private protected void Invoke(object[] args, Action<Delegate> call)
        {
            PersistentCall[] persistent = m_PersistentCalls.ToArray();
            Delegate[] runtime = m_Calls?.GetInvocationList() ?? Array.Empty<Delegate>();
            foreach (PersistentCall p in persistent)
                Run(p.target, () => p.method.Invoke(p.target, p.arguments ?? (p.method.GetParameters().Length == 0 ? null : args)));
            foreach (Delegate listener in runtime)
                Run(listener.Target, () => call(listener));
        }

        private static void Run(object target, Action action)
        {
            if (target is Object o && !o) return;
            try { action(); }
            catch (Exception exception) { Debug.LogException(exception); }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void Invoke() => Invoke(Array.Empty<object>(), d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0) => Invoke(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0));
    }
}
