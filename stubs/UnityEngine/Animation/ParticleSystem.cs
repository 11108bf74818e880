// Stand-in for the Unity engine: ParticleSystem. Nothing is emitted or drawn (particleCount stays 0);
// it holds whether it plays, its emission rate and its main-module settings.
using System;

namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        // Unity's default: a system plays on awake.
        bool playing = true;
        float m_EmissionRate = 10f;
        bool m_Prewarm;

        public bool isPlaying
        {
            get { return playing; }
        }

        public bool isStopped
        {
            get { return !playing; }
        }

        public int particleCount
        {
            get { return 0; }
        }

        [Obsolete("emissionRate property is deprecated. Use emission.rateOverTime, emission.rateOverDistance, emission.rateOverTimeMultiplier or emission.rateOverDistanceMultiplier instead.")]
        public float emissionRate
        {
            get { return m_EmissionRate; }
            set { m_EmissionRate = value; }
        }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }

        public void Clear()
        {
        }

        // A view onto the system's settings: writes through a copy stick.
        public partial struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool prewarm
            {
                get { return system.m_Prewarm; }
                set { system.m_Prewarm = value; }
            }
        }

        public partial struct EmissionModule
        {
        }
    }
}
