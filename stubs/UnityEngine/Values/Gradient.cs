// Stand-in for the Unity engine: Gradient (colour and alpha keys over 0..1, blended or stepped) and its key structs.
using System;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1
    }

    [Serializable]
    public partial struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public partial struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    // A new gradient is opaque white from 0 to 1.
    [Serializable]
    public partial class Gradient
    {
        private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; }

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
            set { m_ColorKeys = SortedColors(value); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
            set { m_AlphaKeys = SortedAlphas(value); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = SortedColors(colorKeys);
            m_AlphaKeys = SortedAlphas(alphaKeys);
        }

        public Color Evaluate(float time)
        {
            float[] colorTimes = new float[m_ColorKeys.Length];
            for (int i = 0; i < colorTimes.Length; i++)
            {
                colorTimes[i] = m_ColorKeys[i].time;
            }
            float[] alphaTimes = new float[m_AlphaKeys.Length];
            for (int i = 0; i < alphaTimes.Length; i++)
            {
                alphaTimes[i] = m_AlphaKeys[i].time;
            }
            int c0;
            int c1;
            float ct = Locate(colorTimes, time, out c0, out c1);
            int a0;
            int a1;
            float at = Locate(alphaTimes, time, out a0, out a1);
            Color result = Color.LerpUnclamped(m_ColorKeys[c0].color, m_ColorKeys[c1].color, ct);
            result.a = Mathf.LerpUnclamped(m_AlphaKeys[a0].alpha, m_AlphaKeys[a1].alpha, at);
            return result;
        }

        // Finds the keys around 'time' and how far between them it lies (0 in Fixed mode: the later key holds).
        private float Locate(float[] times, float time, out int before, out int after)
        {
            before = 0;
            after = 0;
            if (times.Length == 0 || time <= times[0])
            {
                return 0f;
            }
            for (int i = 1; i < times.Length; i++)
            {
                if (time <= times[i])
                {
                    if (mode == GradientMode.Fixed)
                    {
                        before = i;
                        after = i;
                        return 0f;
                    }
                    before = i - 1;
                    after = i;
                    float span = times[i] - times[i - 1];
                    return span > 0f ? (time - times[i - 1]) / span : 1f;
                }
            }
            before = times.Length - 1;
            after = before;
            return 0f;
        }

        private static GradientColorKey[] SortedColors(GradientColorKey[] keys)
        {
            GradientColorKey[] copy = (GradientColorKey[])keys.Clone();
            Array.Sort(copy, (a, b) => a.time.CompareTo(b.time));
            return copy;
        }

        private static GradientAlphaKey[] SortedAlphas(GradientAlphaKey[] keys)
        {
            GradientAlphaKey[] copy = (GradientAlphaKey[])keys.Clone();
            Array.Sort(copy, (a, b) => a.time.CompareTo(b.time));
            return copy;
        }
    }
}
