// Stand-in for the Unity engine: UnityEngine.Events (UnityEvent and its listeners).
// Persistent calls are the ones a scene would carry (wired in the Inspector); they run before
// the listeners added at run time, like in the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract partial class UnityEventBase
    {
        internal readonly List<Delegate> persistentCalls = new List<Delegate>();
        protected readonly List<Delegate> runtimeCalls = new List<Delegate>();

        public int GetPersistentEventCount()
        {
            return persistentCalls.Count;
        }

        public void RemoveAllListeners()
        {
            runtimeCalls.Clear();
        }

        protected void AddCall(Delegate call)
        {
            runtimeCalls.Add(call);
        }

        protected void RemoveCall(Delegate call)
        {
            runtimeCalls.Remove(call);
        }

        // Persistent calls first, then the run-time listeners; a copy, so a listener may change the list.
        protected List<Delegate> CallsToRun()
        {
            List<Delegate> calls = new List<Delegate>(persistentCalls);
            calls.AddRange(runtimeCalls);
            return calls;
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
            foreach (Delegate call in CallsToRun())
            {
                ((UnityAction)call)();
            }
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
            foreach (Delegate call in CallsToRun())
            {
                if (call is UnityAction<T0> action)
                {
                    action(arg0);
                }
                else
                {
                    ((UnityAction)call)();
                }
            }
        }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;

    // Editor API that adds the persistent calls a scene file would hold; the start uses it to wire a scene.
    public static partial class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
        {
            unityEvent.persistentCalls.Add(call);
        }

        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call)
        {
            unityEvent.persistentCalls.Add(call);
        }

        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call)
        {
            unityEvent.persistentCalls.Add(call);
        }

        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument)
        {
            unityEvent.persistentCalls.Add(new UnityAction(() => call(argument)));
        }

        public static void AddFloatPersistentListener(UnityEventBase unityEvent, UnityAction<float> call, float argument)
        {
            unityEvent.persistentCalls.Add(new UnityAction(() => call(argument)));
        }

        public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument)
        {
            unityEvent.persistentCalls.Add(new UnityAction(() => call(argument)));
        }

        public static void AddStringPersistentListener(UnityEventBase unityEvent, UnityAction<string> call, string argument)
        {
            unityEvent.persistentCalls.Add(new UnityAction(() => call(argument)));
        }
    }
}
