// Stand-in for the Unity engine's UnityEngine.Events: UnityAction delegates and UnityEvent, whose
// Invoke calls a snapshot of its listeners (a listener may remove the others while it runs), the
// persistent (inspector-wired) calls first. Persistent calls are serialized: Instantiate keeps them
// and retargets them into the clone, and RemoveAllListeners leaves them, as in the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    internal sealed class PersistentCall
    {
        public Object target;
        public string methodName;
        public bool hasArgument;
        public int intArgument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> listeners;
        private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        protected List<Delegate> Listeners { get { return listeners ?? (listeners = new List<Delegate>()); } }

        protected void Add(Delegate call) { if (call != null) Listeners.Add(call); }
        protected void Remove(Delegate call) { Listeners.Remove(call); }
        protected Delegate[] Snapshot() { return Listeners.ToArray(); }

        public void RemoveAllListeners() { Listeners.Clear(); }
        public int GetPersistentEventCount() { return m_PersistentCalls.Count; }
        internal int ListenerCount { get { return Listeners.Count; } }

        /// <summary>Stand-in only: what the inspector wires into a saved scene or prefab, a public method of
        /// target by name, taking no argument or the event's argument.</summary>
        public void AddPersistentListener(Object target, string methodName)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        }

        /// <summary>Stand-in only: an inspector-wired call with a fixed int argument.</summary>
        public void AddPersistentListener(Object target, string methodName, int argument)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, hasArgument = true, intArgument = argument });
        }

        protected void InvokePersistent(object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (!call.target) continue;
                object[] callArgs = call.hasArgument ? new object[] { call.intArgument } : args;
                MethodInfo method = call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .FirstOrDefault(m => m.Name == call.methodName && m.GetParameters().Count(p => !p.IsOptional) <= callArgs.Length);
                if (method == null) continue;
                ParameterInfo[] parameters = method.GetParameters();
                object[] values = parameters.Select((p, i) => i < callArgs.Length ? callArgs[i] : Type.Missing).ToArray();
                try { method.Invoke(call.target, values); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw(); }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { InvokePersistent(Array.Empty<object>()); foreach (Delegate d in Snapshot()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { InvokePersistent(new object[] { arg0 }); foreach (Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1) { InvokePersistent(new object[] { arg0, arg1 }); foreach (Delegate d in Snapshot()) ((UnityAction<T0, T1>)d)(arg0, arg1); }
    }
}
