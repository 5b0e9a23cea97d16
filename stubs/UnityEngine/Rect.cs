// Stand-in for the Unity engine (UnityEngine.Rect): an axis-aligned rectangle (x, y = min corner).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Only Contains(Vector3, bool) exists here; Unity also has one-argument Contains for Vector2
    /// and Vector3.
    /// </summary>
    public struct Rect : IEquatable<Rect>
    {
        private float m_x, m_y, m_w, m_h;

        public Rect(float x, float y, float width, float height) { m_x = x; m_y = y; m_w = width; m_h = height; }

        public float x { get { return m_x; } set { m_x = value; } }
        public float y { get { return m_y; } set { m_y = value; } }
        public float width { get { return m_w; } set { m_w = value; } }
        public float height { get { return m_h; } set { m_h = value; } }

        // Setting one edge keeps the opposite edge where it is.
        public float xMin { get { return m_x; } set { float max = xMax; m_x = value; m_w = max - value; } }
        public float yMin { get { return m_y; } set { float max = yMax; m_y = value; m_h = max - value; } }
        public float xMax { get { return m_x + m_w; } set { m_w = value - m_x; } }
        public float yMax { get { return m_y + m_h; } set { m_h = value - m_y; } }

        /// allowInverse: a rectangle with negative width or height still counts its area.
        public bool Contains(Vector3 point, bool allowInverse)
        {
            float x0 = xMin, x1 = xMax, y0 = yMin, y1 = yMax;
            if (allowInverse)
            {
                if (x1 < x0) { float t = x0; x0 = x1; x1 = t; }
                if (y1 < y0) { float t = y0; y0 = y1; y1 = t; }
            }
            return point.x >= x0 && point.x < x1 && point.y >= y0 && point.y < y1;
        }

        public bool Equals(Rect o) => m_x.Equals(o.m_x) && m_y.Equals(o.m_y) && m_w.Equals(o.m_w) && m_h.Equals(o.m_h);
        public override bool Equals(object o) => o is Rect r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(m_x, m_y, m_w, m_h);
        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", m_x, m_y, m_w, m_h);
    }
}
