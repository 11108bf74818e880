// Stand-in for the Unity engine: UnityEngine.Events (UnityEvent and its listeners).
// Persistent calls are the ones a scene holds (wired in the Inspector): a target object and a
// method name, so that a cloned object's calls point at the clone. They run before the listeners
// added at run time, as in the engine.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public enum PersistentListenerMode
    {
        EventDefined = 0,
        Void = 1,
        Object = 2,
        Int = 3,
        Float = 4,
        String = 5,
        Bool = 6
    }

    [Serializable]
    internal partial class PersistentCall
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public Object m_Target;
        public string m_MethodName;
        public PersistentListenerMode m_Mode;
        public Object m_ObjectArgument;
        public int m_IntArgument;
        public float m_FloatArgument;
        public string m_StringArgument;
        public bool m_BoolArgument;

        // The event's own argument is passed only in EventDefined mode.
        internal void Invoke(object eventArgument)
        {
            if (!m_Target)
            {
                return;
            }
            object[] args;
            switch (m_Mode)
            {
                case PersistentListenerMode.EventDefined: args = new object[] { eventArgument }; break;
                case PersistentListenerMode.Object: args = new object[] { m_ObjectArgument }; break;
                case PersistentListenerMode.Int: args = new object[] { m_IntArgument }; break;
                case PersistentListenerMode.Float: args = new object[] { m_FloatArgument }; break;
                case PersistentListenerMode.String: args = new object[] { m_StringArgument }; break;
                case PersistentListenerMode.Bool: args = new object[] { m_BoolArgument }; break;
                default: args = new object[0]; break;
            }
            for (Type t = m_Target.GetType(); t != null; t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(Flags | BindingFlags.DeclaredOnly))
                {
                    // Unity picks the method by its name and the argument types of the call's
                    // mode. This stub matches only the name and the parameter count, so among
                    // overloads with the same count the first one found, starting from the most
                    // derived type, runs.
                    if (method.Name == m_MethodName && method.GetParameters().Length == args.Length)
                    {
                        try
                        {
                            method.Invoke(m_Target, args);
                        }
                        catch (TargetInvocationException e)
                        {
                            ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
                        }
                        return;
                    }
                }
            }
            Debug.LogError("Persistent call: no method " + m_MethodName + " on " + m_Target.name);
        }
    }

    [Serializable]
    public abstract partial class UnityEventBase
    {
        internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        readonly List<Delegate> m_RuntimeCalls = new List<Delegate>();

        public int GetPersistentEventCount()
        {
            return m_PersistentCalls.Count;
        }

        public void RemoveAllListeners()
        {
            m_RuntimeCalls.Clear();
        }

        protected void AddCall(Delegate call)
        {
            m_RuntimeCalls.Add(call);
        }

        protected void RemoveCall(Delegate call)
        {
            // List.Remove drops only the first matching delegate. Unity's RemoveListener drops
            // every run-time entry with the same target and method, so a listener added twice here
            // still runs once after one removal.
            m_RuntimeCalls.Remove(call);
        }

        // Persistent calls first, then the run-time listeners (a copy: a listener may change them).
        protected void InvokeCalls(object argument, Action<Delegate> runtimeCall)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                call.Invoke(argument);
            }
            foreach (Delegate call in m_RuntimeCalls.ToArray())
            {
                runtimeCall(call);
            }
        }
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveCall(call);
        }

        public void Invoke()
        {
            InvokeCalls(null, call => ((UnityAction)call)());
        }
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokeCalls(arg0, call => ((UnityAction<T0>)call)(arg0));
        }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine;
    using UnityEngine.Events;

    // Editor API that adds the persistent calls a scene file holds; the start wires a scene with it.
    // The call's target must be an engine object (a component), as in the editor.
    public static partial class UnityEventTools
    {
        static void Add(UnityEventBase unityEvent, Delegate call, PersistentListenerMode mode, object argument)
        {
            Object target = call.Target as Object;
            if (target == null)
            {
                throw new ArgumentException("A persistent listener needs a method of a UnityEngine.Object");
            }
            PersistentCall persistent = new PersistentCall();
            persistent.m_Target = target;
            persistent.m_MethodName = call.Method.Name;
            persistent.m_Mode = mode;
            switch (mode)
            {
                case PersistentListenerMode.Int: persistent.m_IntArgument = (int)argument; break;
                case PersistentListenerMode.Float: persistent.m_FloatArgument = (float)argument; break;
                case PersistentListenerMode.String: persistent.m_StringArgument = (string)argument; break;
                case PersistentListenerMode.Bool: persistent.m_BoolArgument = (bool)argument; break;
                case PersistentListenerMode.Object: persistent.m_ObjectArgument = (Object)argument; break;
            }
            unityEvent.m_PersistentCalls.Add(persistent);
        }

        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
        {
            Add(unityEvent, call, PersistentListenerMode.Void, null);
        }

        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call)
        {
            Add(unityEvent, call, PersistentListenerMode.EventDefined, null);
        }

        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call)
        {
            Add(unityEvent, call, PersistentListenerMode.Void, null);
        }

        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument)
        {
            Add(unityEvent, call, PersistentListenerMode.Int, argument);
        }

        public static void AddFloatPersistentListener(UnityEventBase unityEvent, UnityAction<float> call, float argument)
        {
            Add(unityEvent, call, PersistentListenerMode.Float, argument);
        }

        public static void AddStringPersistentListener(UnityEventBase unityEvent, UnityAction<string> call, string argument)
        {
            Add(unityEvent, call, PersistentListenerMode.String, argument);
        }

        public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument)
        {
            Add(unityEvent, call, PersistentListenerMode.Bool, argument);
        }

        public static void AddObjectPersistentListener<T>(UnityEventBase unityEvent, UnityAction<T> call, T argument) where T : Object
        {
            Add(unityEvent, call, PersistentListenerMode.Object, argument);
        }
    }
}
