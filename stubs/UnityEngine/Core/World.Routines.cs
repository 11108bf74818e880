// Stand-in for the Unity engine: coroutines and delayed calls (Invoke/InvokeRepeating) of the
// world, resumed at their places in the frame (see EngineLoop).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static partial class World
    {
        internal const double TimeEpsilon = 1e-6;

        internal enum Wait
        {
            NextFrame,
            Seconds,
            EndOfFrame,
            FixedUpdate,
            Routine,
            Operation
        }

        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        // Counts the resume passes, so that a pass does not resume a routine twice.
        static long s_Pass;

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            GameObject go = owner.m_GameObject;
            if (!owner.IsAlive() || !go.activeInHierarchy || go.IsAsset)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (ReferenceEquals(go, null) ? "" : go.name) + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(owner, routine, methodName);
            s_Coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static Coroutine StartCoroutineByName(MonoBehaviour owner, string methodName, object value, bool hasValue)
        {
            foreach (MethodInfo m in Messages.Find(owner.GetType(), methodName))
            {
                ParameterInfo[] parameters = m.GetParameters();
                if (parameters.Length == (hasValue ? 1 : 0) && typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
                {
                    IEnumerator routine;
                    try
                    {
                        routine = (IEnumerator)m.Invoke(owner, hasValue ? new object[] { value } : null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e);
                        return null;
                    }
                    return StartCoroutine(owner, routine, methodName);
                }
            }
            Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
            return null;
        }

        // Stops the matching routines of the owner, and the routines nested in them.
        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            bool stopped = false;
            foreach (Coroutine coroutine in s_Coroutines)
            {
                if (!coroutine.m_Done && ReferenceEquals(coroutine.m_Owner, owner) && match(coroutine))
                {
                    coroutine.m_Done = true;
                    stopped = true;
                }
            }
            while (stopped)
            {
                stopped = false;
                foreach (Coroutine coroutine in s_Coroutines)
                {
                    if (!coroutine.m_Done && coroutine.m_Parent != null && coroutine.m_Parent.m_Done)
                    {
                        coroutine.m_Done = true;
                        stopped = true;
                    }
                }
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        // Runs the routine up to its next yield and records what it waits for.
        static void Step(Coroutine coroutine)
        {
            while (!coroutine.m_Done)
            {
                bool more;
                try
                {
                    more = coroutine.m_Routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (coroutine.m_Done)
                {
                    return;
                }
                if (!more)
                {
                    Finish(coroutine);
                    return;
                }
                if (!WaitFor(coroutine, coroutine.m_Routine.Current))
                {
                    return;
                }
            }
        }

        // Records the wait; false when the routine must go on at once.
        static bool WaitFor(Coroutine coroutine, object instruction)
        {
            coroutine.m_WaitFrame = Time.s_FrameCount;
            coroutine.m_WaitPass = s_Pass;
            coroutine.m_WaitFor = instruction;
            coroutine.m_Wait = Wait.NextFrame;
            if (instruction is WaitForSeconds)
            {
                coroutine.m_Wait = Wait.Seconds;
                coroutine.m_WaitUntil = Time.s_Time + ((WaitForSeconds)instruction).m_Seconds;
            }
            else if (instruction is WaitForEndOfFrame)
            {
                coroutine.m_Wait = Wait.EndOfFrame;
            }
            else if (instruction is WaitForFixedUpdate)
            {
                coroutine.m_Wait = Wait.FixedUpdate;
            }
            else if (instruction is AsyncOperation)
            {
                coroutine.m_Wait = Wait.Operation;
            }
            else if (instruction is Coroutine)
            {
                Coroutine inner = (Coroutine)instruction;
                if (!inner.m_Done)
                {
                    coroutine.m_Wait = Wait.Routine;
                    AddWaiter(inner, coroutine);
                }
            }
            else if (instruction is IEnumerator)
            {
                // A nested routine (or a CustomYieldInstruction) runs as a coroutine of the same
                // behaviour; this one goes on once it has finished.
                Coroutine inner = new Coroutine(coroutine.m_Owner, (IEnumerator)instruction, null);
                inner.m_Parent = coroutine;
                s_Coroutines.Add(inner);
                Step(inner);
                if (inner.m_Done)
                {
                    return !coroutine.m_Done;
                }
                coroutine.m_Wait = Wait.Routine;
                coroutine.m_WaitFor = inner;
                AddWaiter(inner, coroutine);
            }
            return false;
        }

        static void AddWaiter(Coroutine inner, Coroutine waiter)
        {
            if (inner.m_Waiters == null)
            {
                inner.m_Waiters = new List<Coroutine>();
            }
            inner.m_Waiters.Add(waiter);
        }

        static void Finish(Coroutine coroutine)
        {
            coroutine.m_Done = true;
            s_Coroutines.Remove(coroutine);
            if (coroutine.m_Waiters == null)
            {
                return;
            }
            foreach (Coroutine waiter in coroutine.m_Waiters.ToArray())
            {
                if (!waiter.m_Done && waiter.m_Wait == Wait.Routine && ReferenceEquals(waiter.m_WaitFor, coroutine))
                {
                    Step(waiter);
                }
            }
        }

        // Resumes every routine whose wait of the given kinds is over.
        internal static void ResumeCoroutines(bool endOfFrame, bool fixedUpdate)
        {
            s_Pass++;
            foreach (Coroutine coroutine in s_Coroutines.ToArray())
            {
                if (coroutine.m_Done || coroutine.m_WaitPass >= s_Pass)
                {
                    continue;
                }
                bool resume;
                switch (coroutine.m_Wait)
                {
                    case Wait.EndOfFrame:
                        resume = endOfFrame;
                        break;
                    case Wait.FixedUpdate:
                        resume = fixedUpdate;
                        break;
                    case Wait.NextFrame:
                        resume = !endOfFrame && !fixedUpdate && coroutine.m_WaitFrame < Time.s_FrameCount;
                        break;
                    case Wait.Seconds:
                        resume = !endOfFrame && !fixedUpdate && coroutine.m_WaitFrame < Time.s_FrameCount
                            && Time.s_Time + TimeEpsilon >= coroutine.m_WaitUntil;
                        break;
                    case Wait.Operation:
                        resume = !endOfFrame && !fixedUpdate && coroutine.m_WaitFrame < Time.s_FrameCount
                            && ((AsyncOperation)coroutine.m_WaitFor).m_IsDone;
                        break;
                    default:
                        resume = false;
                        break;
                }
                if (resume)
                {
                    Step(coroutine);
                }
            }
        }

        // ---- Invoke / InvokeRepeating ----

        sealed class PendingInvoke
        {
            public MonoBehaviour target;
            public string methodName;
            public double time;
            public float repeatRate;
            public bool cancelled;
        }

        static readonly List<PendingInvoke> s_Invokes = new List<PendingInvoke>();

        internal static void AddInvoke(MonoBehaviour target, string methodName, float time, float repeatRate)
        {
            if (Messages.FindParameterless(target.GetType(), methodName) == null)
            {
                Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            PendingInvoke pending = new PendingInvoke();
            pending.target = target;
            pending.methodName = methodName;
            pending.time = Time.s_Time + time;
            pending.repeatRate = repeatRate;
            s_Invokes.Add(pending);
        }

        internal static void CancelInvokes(MonoBehaviour target, string methodName)
        {
            foreach (PendingInvoke pending in s_Invokes)
            {
                if (ReferenceEquals(pending.target, target) && (methodName == null || pending.methodName == methodName))
                {
                    pending.cancelled = true;
                }
            }
            s_Invokes.RemoveAll(p => p.cancelled);
        }

        internal static bool IsInvoking(MonoBehaviour target, string methodName)
        {
            return s_Invokes.Exists(p => !p.cancelled && ReferenceEquals(p.target, target) && (methodName == null || p.methodName == methodName));
        }

        // Calls every delayed method that is due (by game time), in the order they fall due.
        internal static void RunInvokes()
        {
            List<PendingInvoke> due = s_Invokes.FindAll(p => !p.cancelled && p.time <= Time.s_Time + TimeEpsilon);
            due.Sort((a, b) => a.time.CompareTo(b.time));
            foreach (PendingInvoke pending in due)
            {
                if (pending.cancelled || !pending.target.IsAlive())
                {
                    pending.cancelled = true;
                    continue;
                }
                if (pending.repeatRate > 0f)
                {
                    pending.time += pending.repeatRate;
                }
                else
                {
                    pending.cancelled = true;
                }
                MethodInfo method = Messages.FindParameterless(pending.target.GetType(), pending.methodName);
                if (method.ReturnType == typeof(void) || pending.target.m_GameObject.activeInHierarchy)
                {
                    Messages.Call(pending.target, method, null);
                }
            }
            s_Invokes.RemoveAll(p => p.cancelled);
        }

        // ---- FixedUpdate ----

        static double s_FixedAccumulator;

        // Runs as many fixed steps as the game time of this frame holds (at most a third of a second).
        internal static void RunFixedSteps()
        {
            s_FixedAccumulator = Math.Min(s_FixedAccumulator + Time.s_DeltaTime, 1.0 / 3.0);
            while (Time.s_FixedDeltaTime > 0f && s_FixedAccumulator + TimeEpsilon >= Time.s_FixedDeltaTime)
            {
                s_FixedAccumulator -= Time.s_FixedDeltaTime;
                Time.s_InFixedUpdate = true;
                try
                {
                    RunMessage("FixedUpdate");
                    ResumeCoroutines(false, true);
                }
                finally
                {
                    Time.s_InFixedUpdate = false;
                }
            }
        }

        static void ClearRoutines()
        {
            foreach (Coroutine coroutine in s_Coroutines)
            {
                coroutine.m_Done = true;
            }
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_FixedAccumulator = 0;
        }
    }
}
