// Stand-in for the Unity engine (UnityEngine.Camera): a camera's projection, worked out from its transform
// (it looks along its forward, +z, with its up as screen up) and Screen's size. Screen points are in pixels from
// the bottom-left corner, z = distance along the camera's forward.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float m_fieldOfView = 60f;
        private bool m_orthographic;
        private float m_orthographicSize = 5f;
        private float m_near = 0.3f;
        private float m_far = 1000f;
        private Rect m_rect = new Rect(0f, 0f, 1f, 1f);
        private float m_aspect = -1f;   // < 0: from the pixel rect

        /// The first enabled camera tagged "MainCamera" on a live object, or null.
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                }
                return null;
            }
        }

        /// Vertical field of view in degrees.
        public float fieldOfView { get { return m_fieldOfView; } set { m_fieldOfView = value; } }
        public bool orthographic { get { return m_orthographic; } set { m_orthographic = value; } }
        /// Half the view's height in world units (orthographic).
        public float orthographicSize { get { return m_orthographicSize; } set { m_orthographicSize = value; } }
        public float nearClipPlane { get { return m_near; } set { m_near = value; } }
        public float farClipPlane { get { return m_far; } set { m_far = value; } }
        /// The viewport on the screen, 0..1.
        public Rect rect { get { return m_rect; } set { m_rect = value; } }

        public Rect pixelRect => new Rect(m_rect.x * Screen.width, m_rect.y * Screen.height, m_rect.width * Screen.width, m_rect.height * Screen.height);

        /// Width / height; from the pixel rect until set, and again after ResetAspect.
        public float aspect
        {
            get
            {
                if (m_aspect > 0f) return m_aspect;
                Rect p = pixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
            set { m_aspect = value; }
        }

        public void ResetAspect() { m_aspect = -1f; }

        // half the view's width and height at distance 1 (perspective) or in world units (orthographic)
        private Vector2 HalfExtent()
        {
            float hy = m_orthographic ? m_orthographicSize : (float)Math.Tan(m_fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(hy * aspect, hy);
        }

        // screen pixel -> -1..1 across the camera's viewport
        private Vector2 ToNdc(Vector3 screen)
        {
            Rect p = pixelRect;
            return new Vector2(p.width > 0f ? (screen.x - p.x) / p.width * 2f - 1f : 0f,
                               p.height > 0f ? (screen.y - p.y) / p.height * 2f - 1f : 0f);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 l = Quaternion.Inverse(t.rotation) * (position - t.position);
            Vector2 h = HalfExtent();
            float nx, ny;
            if (m_orthographic) { nx = l.x / h.x; ny = l.y / h.y; }
            else
            {
                float z = Math.Abs(l.z) > 1e-6f ? l.z : 1e-6f;
                nx = l.x / (z * h.x); ny = l.y / (z * h.y);
            }
            Rect p = pixelRect;
            return new Vector3(p.x + (nx + 1f) * 0.5f * p.width, p.y + (ny + 1f) * 0.5f * p.height, l.z);
        }

        /// position.z is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Transform t = transform;
            Vector2 n = ToNdc(position);
            Vector2 h = HalfExtent();
            Vector3 l = m_orthographic
                ? new Vector3(n.x * h.x, n.y * h.y, position.z)
                : new Vector3(n.x * h.x * position.z, n.y * h.y * position.z, position.z);
            return t.position + t.rotation * l;
        }

        /// A ray from the near plane through the screen point.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Transform t = transform;
            Vector2 n = ToNdc(position);
            Vector2 h = HalfExtent();
            if (m_orthographic)
            {
                Vector3 o = new Vector3(n.x * h.x, n.y * h.y, m_near);
                return new Ray(t.position + t.rotation * o, t.rotation * Vector3.forward);
            }
            Vector3 d = new Vector3(n.x * h.x, n.y * h.y, 1f);
            return new Ray(t.position + t.rotation * (d * m_near), t.rotation * d);
        }
    }
}
