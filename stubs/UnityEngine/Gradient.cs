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
            set { m_color = SortedByTime(value, k => k.time); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])m_alpha.Clone(); }
            set { m_alpha = SortedByTime(value, k => k.time); }
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int i, j; float f;
            if (Find(m_color, k => k.time, time, out i, out j, out f)) c = Color.Lerp(m_color[i].color, m_color[j].color, f);
            c.a = Find(m_alpha, k => k.time, time, out i, out j, out f) ? Mathf.Lerp(m_alpha[i].alpha, m_alpha[j].alpha, f) : 1f;
            return c;
        }

        private static T[] SortedByTime<T>(T[] keys, Func<T, float> timeOf)
        {
            T[] sorted = keys == null ? new T[0] : (T[])keys.Clone();
            Array.Sort(sorted, (a, b) => timeOf(a).CompareTo(timeOf(b)));
            return sorted;
        }

        // The keys i and j either side of time and the fraction f from i to j; before the first key (after the
        // last) i = j = that key. False when there are no keys.
        private static bool Find<T>(T[] keys, Func<T, float> timeOf, float time, out int i, out int j, out float f)
        {
            i = j = 0; f = 0f;
            int n = keys.Length;
            if (n == 0) return false;
            if (time <= timeOf(keys[0])) return true;
            if (time >= timeOf(keys[n - 1])) { i = j = n - 1; return true; }
            while (time > timeOf(keys[i + 1])) i++;
            j = i + 1;
            float dt = timeOf(keys[j]) - timeOf(keys[i]);
            f = dt > 0f ? (time - timeOf(keys[i])) / dt : 1f;
            return true;
        }
    }
}
