// Stand-in for the Unity engine: Animator. Nothing is animated; parameters are held per name hash, and
// the current state's normalized time runs with the clock (every state lasts one second, scaled by speed).
// With a controller (RuntimeAnimatorController: the asset's states, which the start makes, as the
// repository holds no assets), each frame the animator enters the first state whose bool parameter
// is set (or the one without a parameter), and the state's clip events call their methods on the
// animator's object, as the engine's animation events do, when the clip time passes them.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2
    }

    public partial class Animator : Behaviour
    {
        public AnimatorUpdateMode updateMode;

        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> integers = new Dictionary<int, int>();
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();

        float m_Speed = 1f;
        int stateHash;
        float normalizedTime;
        float stamp = float.NaN;
        RuntimeAnimatorController m_Controller;
        // The controller's state that the parameters last chose, and the clip time up to which its
        // events have been sent.
        RuntimeAnimatorController.State chosen;
        float eventTime;

        static readonly List<Animator> s_All = new List<Animator>();

        static Animator()
        {
            EngineLoop.frameHooks.Add(UpdateControlled);
        }

        public Animator()
        {
            s_All.Add(this);
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; }
        }

        public float speed
        {
            get { return m_Speed; }
            set
            {
                Advance();
                m_Speed = value;
            }
        }

        // A stable hash: the same name always gives the same id, in every run.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return (int)hash;
            }
        }

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { floats[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { float value; floats.TryGetValue(id, out value); return value; }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { bool value; bools.TryGetValue(id, out value); return value; }

        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { integers[id] = value; }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        // A state already playing goes on unless a time is given; another state starts from 0.
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Advance();
            if (!float.IsNegativeInfinity(normalizedTime))
            {
                this.normalizedTime = normalizedTime;
            }
            else if (stateNameHash != stateHash)
            {
                this.normalizedTime = 0f;
            }
            stateHash = stateNameHash;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Advance();
            return new AnimatorStateInfo(normalizedTime, chosen != null && stateHash == StringToHash(chosen.name) ? chosen.tag : null);
        }

        // No clips are held.
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return new AnimatorClipInfo[0];
        }

        // Back to the default state, parameters cleared.
        public void Rebind()
        {
            floats.Clear();
            integers.Clear();
            bools.Clear();
            stateHash = 0;
            normalizedTime = 0f;
            stamp = float.NaN;
            chosen = null;
        }

        // Each frame: every animator with a controller, live and playing, enters the state its
        // parameters choose and sends the events its clip time has passed.
        static void UpdateControlled()
        {
            s_All.RemoveAll(a => ReferenceEquals(a, null) || a.m_Destroyed);
            foreach (Animator animator in s_All.ToArray())
            {
                if (animator.isActiveAndEnabled && animator.m_Controller != null)
                {
                    animator.Evaluate();
                }
            }
        }

        void Evaluate()
        {
            Advance();
            RuntimeAnimatorController.State state = null;
            foreach (RuntimeAnimatorController.State candidate in m_Controller.states)
            {
                if (string.IsNullOrEmpty(candidate.parameter) ? state == null : GetBool(candidate.parameter))
                {
                    state = candidate;
                    if (!string.IsNullOrEmpty(candidate.parameter))
                    {
                        break;
                    }
                }
            }
            if (state != chosen)
            {
                chosen = state;
                stateHash = state != null ? StringToHash(state.name) : 0;
                normalizedTime = 0f;
                eventTime = -1f;
            }
            if (chosen == null)
            {
                return;
            }
            for (int i = 0; i < chosen.eventTimes.Count; i++)
            {
                if (chosen.eventTimes[i] > eventTime && chosen.eventTimes[i] <= normalizedTime)
                {
                    SendMessage(chosen.eventFunctions[i], SendMessageOptions.DontRequireReceiver);
                }
            }
            eventTime = normalizedTime;
        }

        void Advance()
        {
            float now = updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time;
            if (!float.IsNaN(stamp) && isActiveAndEnabled)
            {
                normalizedTime += (now - stamp) * m_Speed;
            }
            stamp = now;
        }
    }

    public partial struct AnimatorStateInfo
    {
        readonly float m_NormalizedTime;
        readonly string m_Tag;

        internal AnimatorStateInfo(float normalizedTime, string tag)
        {
            m_NormalizedTime = normalizedTime;
            m_Tag = tag;
        }

        public float normalizedTime
        {
            get { return m_NormalizedTime; }
        }

        // Only a controller's states carry tags.
        public bool IsTag(string tag)
        {
            return m_Tag != null && m_Tag == tag;
        }
    }

    // An animator controller asset. Stand-in only: its states, each playing while its bool
    // parameter is set (none: the default state), with a tag and clip events (method names at clip
    // times, 1 = the clip's end).
    public partial class RuntimeAnimatorController : Object
    {
        public readonly List<State> states = new List<State>();

        public sealed class State
        {
            public string name;
            public string tag;
            public string parameter;
            public readonly List<float> eventTimes = new List<float>();
            public readonly List<string> eventFunctions = new List<string>();
        }
    }

    public partial struct AnimatorClipInfo
    {
    }
}
