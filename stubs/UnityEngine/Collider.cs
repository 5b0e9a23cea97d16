// Stand-in for the Unity engine (UnityEngine.Collider, SphereCollider, BoxCollider): collision shapes that
// Physics.Simulate and Physics.SphereCast read. A shape follows its transform: position, rotation and lossy scale.
namespace UnityEngine
{
    public abstract class Collider : Component
    {
        private bool m_enabled = true;
        private bool m_isTrigger;

        /// A disabled collider takes no part in contacts or casts (no exit message is sent when it is turned off).
        public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
        public bool isTrigger { get { return m_isTrigger; } set { m_isTrigger = value; } }

        /// The Rigidbody on this object or the nearest parent, or null for a static collider.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        // World shape, used by Physics.
        internal abstract Physics.Shape GetShape();
    }

    public class SphereCollider : Collider
    {
        private float m_radius = 0.5f;

        public float radius { get { return m_radius; } set { m_radius = value; } }

        internal override Physics.Shape GetShape()
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            float sc = Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            return Physics.Shape.Sphere(t.position, m_radius * sc);
        }
    }

    public class BoxCollider : Collider
    {
        private Vector3 m_size = Vector3.one;
        private Vector3 m_center = Vector3.zero;

        public Vector3 size { get { return m_size; } set { m_size = value; } }
        public Vector3 center { get { return m_center; } set { m_center = value; } }

        internal override Physics.Shape GetShape()
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            Quaternion rot = t.rotation;
            Vector3 half = Vector3.Scale(m_size, s) * 0.5f;
            half = new Vector3(Mathf.Abs(half.x), Mathf.Abs(half.y), Mathf.Abs(half.z));
            return Physics.Shape.Box(t.position + rot * Vector3.Scale(m_center, s), rot, half);
        }
    }
}
