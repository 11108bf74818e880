// Stand-in for the Unity engine: MonoBehaviour, the base of every script. Its messages
// (Awake, OnEnable, Start, Update...) are called by the player loop in World/EngineLoop.
using System.Collections;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_EnableCalled;

        public static void print(object message)
        {
            Debug.Log(message);
        }

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return World.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return World.StartCoroutineByName(this, methodName, null, false);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            return World.StartCoroutineByName(this, methodName, value, true);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            World.StopCoroutines(this, c => ReferenceEquals(c.m_Routine, routine));
        }

        public void StopCoroutine(Coroutine routine)
        {
            World.StopCoroutines(this, c => ReferenceEquals(c, routine));
        }

        public void StopCoroutine(string methodName)
        {
            World.StopCoroutines(this, c => c.m_MethodName == methodName);
        }

        public void StopAllCoroutines()
        {
            World.StopCoroutines(this, c => true);
        }

        // ---- delayed calls by name ----

        public void Invoke(string methodName, float time)
        {
            World.AddInvoke(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            World.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            World.CancelInvokes(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            World.CancelInvokes(this, methodName);
        }

        public bool IsInvoking()
        {
            return World.IsInvoking(this, null);
        }

        public bool IsInvoking(string methodName)
        {
            return World.IsInvoking(this, methodName);
        }
    }
}
