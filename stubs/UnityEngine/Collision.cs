// Stand-in for the Unity engine (UnityEngine.Collision, UnityEngine.ContactPoint): what OnCollisionEnter/Stay/Exit
// receive, describing the other side of the contact.
namespace UnityEngine
{
    public class Collision
    {
        internal Collision(Collider other, ContactPoint[] contacts)
        {
            collider = other;
            Rigidbody rb = other.attachedRigidbody;
            gameObject = rb != null ? rb.gameObject : other.gameObject;
            this.contacts = contacts;
        }

        /// The other object (its Rigidbody's object when it has one).
        public GameObject gameObject { get; }
        /// The other collider.
        public Collider collider { get; }
        public ContactPoint[] contacts { get; }
    }

    public struct ContactPoint
    {
        internal ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider)
        {
            this.point = point; this.normal = normal; this.thisCollider = thisCollider; this.otherCollider = otherCollider;
        }

        /// On the surface of the other collider.
        public Vector3 point { get; }
        /// Points from the other collider toward this one.
        public Vector3 normal { get; }
        public Collider thisCollider { get; }
        public Collider otherCollider { get; }
    }
}
