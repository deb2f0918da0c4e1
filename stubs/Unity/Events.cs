// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners and serialized (persistent) listeners.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    // A listener stored with the scene: target object, method name and an optional fixed argument.
    [Serializable]
    internal sealed class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_MethodName;
        [SerializeField] internal bool m_HasArgument;
        [SerializeField] internal int m_ArgumentKind;
        [SerializeField] internal Object m_ObjectArgument;
        [SerializeField] internal int m_IntArgument;
        [SerializeField] internal float m_FloatArgument;
        [SerializeField] internal string m_StringArgument;
        [SerializeField] internal bool m_BoolArgument;

        internal object Argument
        {
            get
            {
                switch (m_ArgumentKind)
                {
                    case 1: return m_IntArgument;
                    case 2: return m_FloatArgument;
                    case 3: return m_StringArgument;
                    case 4: return m_BoolArgument;
                    default: return m_ObjectArgument;
                }
            }
        }

        internal void Invoke(object[] eventArgs)
        {
            if (m_Target == null) return;
            foreach (MethodInfo m in Methods(m_Target.GetType()))
            {
                ParameterInfo[] ps = m.GetParameters();
                object[] args = null;
                if (m_HasArgument)
                {
                    object a = Argument;
                    if (ps.Length != 1 || (a == null ? ps[0].ParameterType.IsValueType : !ps[0].ParameterType.IsInstanceOfType(a))) continue;
                    args = new[] { a };
                }
                else if (ps.Length == eventArgs.Length && ps.Length > 0 && Matches(ps, eventArgs))
                {
                    args = eventArgs;
                }
                else if (ps.Length != 0)
                {
                    continue;
                }
                try
                {
                    m.Invoke(m_Target, args);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
                return;
            }
            Debug.LogError("Invalid persistent listener: no method " + m_Target.GetType().Name + "." + m_MethodName + " fits.");
        }

        IEnumerable<MethodInfo> Methods(Type t)
        {
            for (; t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == m_MethodName && !m.IsGenericMethodDefinition) yield return m;
        }

        static bool Matches(ParameterInfo[] ps, object[] args)
        {
            for (int i = 0; i < ps.Length; i++)
                if (args[i] != null && !ps[i].ParameterType.IsInstanceOfType(args[i])) return false;
            return true;
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        // Runtime listeners are not serialized, so Instantiate does not copy them.
        readonly List<Delegate> m_Listeners = new List<Delegate>();

        /// <summary>
        /// There is no RemoveListener or RemoveAllListeners here, unlike Unity's events, so a
        /// runtime listener stays for the whole life of the event.
        /// </summary>
        protected void AddDelegate(Delegate d) { m_Listeners.Add(d); }

        // Persistent calls first, then runtime listeners, each over a snapshot taken at the call;
        // a listener on a destroyed object is skipped, as Unity's AllowInvoke does.
        protected void InvokeAll(object[] args, Action<Delegate> runtime)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
                call.Invoke(args);
            foreach (Delegate d in m_Listeners.ToArray())
                if (!(d.Target is UnityEngine.Object o) || o) runtime(d);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddDelegate(call); }
        public void Invoke() { InvokeAll(Array.Empty<object>(), d => ((UnityAction)d)()); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddDelegate(call); }
        public void Invoke(T0 arg0) { InvokeAll(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0)); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddDelegate(call); }
        public void Invoke(T0 arg0, T1 arg1) { InvokeAll(new object[] { arg0, arg1 }, d => ((UnityAction<T0, T1>)d)(arg0, arg1)); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        /// <summary>
        /// This event has no AddListener here, unlike Unity's three-argument UnityEvent, so it
        /// reaches only persistent listeners.
        /// </summary>
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { InvokeAll(new object[] { arg0, arg1, arg2 }, d => ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2)); }
    }
}

namespace UnityEngine.StandIn
{
    public static partial class Engine
    {
        // A listener as the scene file would store it: called by Invoke, copied by Instantiate, retargeted to clones.
        public static void AddPersistentListener(UnityEventBase ev, Object target, string methodName)
        {
            ev.m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName, m_StringArgument = "" });
        }

        public static void AddPersistentListener(UnityEventBase ev, Object target, string methodName, int argument)
        {
            ev.m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName, m_HasArgument = true, m_ArgumentKind = 1, m_IntArgument = argument, m_StringArgument = "" });
        }

        public static void AddPersistentListener(UnityEventBase ev, Object target, string methodName, float argument)
        {
            ev.m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName, m_HasArgument = true, m_ArgumentKind = 2, m_FloatArgument = argument, m_StringArgument = "" });
        }

        public static void AddPersistentListener(UnityEventBase ev, Object target, string methodName, string argument)
        {
            ev.m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName, m_HasArgument = true, m_ArgumentKind = 3, m_StringArgument = argument ?? "" });
        }

        public static void AddPersistentListener(UnityEventBase ev, Object target, string methodName, bool argument)
        {
            ev.m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName, m_HasArgument = true, m_ArgumentKind = 4, m_BoolArgument = argument, m_StringArgument = "" });
        }

        public static void AddPersistentListener(UnityEventBase ev, Object target, string methodName, Object argument)
        {
            ev.m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName, m_HasArgument = true, m_ArgumentKind = 5, m_ObjectArgument = argument, m_StringArgument = "" });
        }
    }
}
