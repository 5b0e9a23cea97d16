// Stand-in for the Unity engine (UnityEngine.Rigidbody): a body that Physics.Simulate moves by its velocity each
// fixed step (no gravity, no friction, no mass: a moving sphere bounces off what it hits). A kinematic body is
// not moved or pushed, but still makes its colliders report contacts.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        private Vector3 m_velocity;
        private Vector3 m_angularVelocity;
        private bool m_isKinematic;

        public Vector3 velocity { get { return m_velocity; } set { m_velocity = value; } }
        /// Radians per second about the world axis; turns the transform each step.
        public Vector3 angularVelocity { get { return m_angularVelocity; } set { m_angularVelocity = value; } }
        public bool isKinematic { get { return m_isKinematic; } set { m_isKinematic = value; } }

        /// Bodies here never sleep; kept for the callers.
        public void WakeUp() { }
    }
}
