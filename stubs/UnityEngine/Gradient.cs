// Stand-in for the Unity engine (UnityEngine.Gradient, GradientColorKey, GradientAlphaKey): colour and alpha keys
// over time 0..1, blended linearly; clamped outside the first/last key. Loaded from JSON as
// {"colorKeys":[{"color":{"r":..,"g":..,"b":..,"a":..},"time":..}],"alphaKeys":[{"alpha":..,"time":..}]}.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] m_color = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] m_alpha = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_color.Clone(); }
            set
            {
                m_color = value == null ? new GradientColorKey[0] : (GradientColorKey[])value.Clone();
                Array.Sort(m_color, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])m_alpha.Clone(); }
            set
            {
                m_alpha = value == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])value.Clone();
                Array.Sort(m_alpha, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = m_color.Length;
            if (n > 0)
            {
                if (time <= m_color[0].time) c = m_color[0].color;
                else if (time >= m_color[n - 1].time) c = m_color[n - 1].color;
                else
                {
                    int i = 0;
                    while (time > m_color[i + 1].time) i++;
                    float dt = m_color[i + 1].time - m_color[i].time;
                    c = Color.Lerp(m_color[i].color, m_color[i + 1].color, dt > 0f ? (time - m_color[i].time) / dt : 1f);
                }
            }
            float a = 1f;
            n = m_alpha.Length;
            if (n > 0)
            {
                if (time <= m_alpha[0].time) a = m_alpha[0].alpha;
                else if (time >= m_alpha[n - 1].time) a = m_alpha[n - 1].alpha;
                else
                {
                    int i = 0;
                    while (time > m_alpha[i + 1].time) i++;
                    float dt = m_alpha[i + 1].time - m_alpha[i].time;
                    a = Mathf.Lerp(m_alpha[i].alpha, m_alpha[i + 1].alpha, dt > 0f ? (time - m_alpha[i].time) / dt : 1f);
                }
            }
            c.a = a;
            return c;
        }
    }
}
