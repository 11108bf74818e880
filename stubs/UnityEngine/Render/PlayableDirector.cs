// Stand-in for the Unity engine: UnityEngine.Playables. A PlayableDirector holds its time and
// state; while it plays (enabled, on an active object) its time advances by Time.deltaTime each
// frame and it stops at the end of its asset (no asset: at 0). Nothing in a timeline runs.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused = 0,
        Playing = 1
    }

    public partial class PlayableAsset : ScriptableObject
    {
        // How long the asset plays, in seconds; endless unless a kind of asset knows.
        public virtual double duration
        {
            get { return double.PositiveInfinity; }
        }
    }

    public partial class PlayableDirector : Behaviour
    {
        static readonly List<PlayableDirector> s_All = new List<PlayableDirector>();

        double m_Time;
        PlayableAsset m_Asset;
        [System.NonSerialized]
        PlayState m_State;

        static PlayableDirector()
        {
            EngineLoop.frameHooks.Add(AdvanceAll);
        }

        public PlayableDirector()
        {
            s_All.Add(this);
        }

        public double time
        {
            get { return m_Time; }
            set { m_Time = value; }
        }

        public PlayableAsset playableAsset
        {
            get { return m_Asset; }
            set { m_Asset = value; }
        }

        public double duration
        {
            get { return m_Asset != null ? m_Asset.duration : 0.0; }
        }

        public PlayState state
        {
            get { return m_State; }
        }

        public void Play()
        {
            m_State = PlayState.Playing;
        }

        public void Pause()
        {
            m_State = PlayState.Paused;
        }

        public void Resume()
        {
            m_State = PlayState.Playing;
        }

        public void Stop()
        {
            m_State = PlayState.Paused;
            m_Time = 0.0;
        }

        // Shows the timeline at the current time: nothing to show here.
        public void Evaluate()
        {
        }

        static void AdvanceAll()
        {
            s_All.RemoveAll(d => !d.IsAlive());
            foreach (PlayableDirector director in s_All.ToArray())
            {
                if (director.m_State != PlayState.Playing || !director.isActiveAndEnabled)
                {
                    continue;
                }
                director.m_Time += Time.deltaTime;
                if (director.m_Time >= director.duration)
                {
                    director.m_Time = director.duration;
                    director.m_State = PlayState.Paused;
                }
            }
        }
    }
}
