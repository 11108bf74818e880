// Stand-in for the Unity engine: Animator. Nothing is animated; parameters are held per name hash, and
// the current state's normalized time runs with the clock (every state lasts one second, scaled by speed).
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
            return new AnimatorStateInfo(normalizedTime);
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

        internal AnimatorStateInfo(float normalizedTime)
        {
            m_NormalizedTime = normalizedTime;
        }

        public float normalizedTime
        {
            get { return m_NormalizedTime; }
        }

        // The stand-in's states carry no tags.
        public bool IsTag(string tag)
        {
            return false;
        }
    }

    public partial struct AnimatorClipInfo
    {
    }
}
