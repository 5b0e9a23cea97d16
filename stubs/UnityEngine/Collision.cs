// Stand-in for the Unity engine (UnityEngine.Collision, UnityEngine.ContactPoint): what OnCollisionEnter/Stay/Exit
// receive, describing the other side of the contact.
namespace UnityEngine
{
    public class Collision
    {
        internal Collision(Collider other, Vector3 point)
        {
            Rigidbody rb = other.attachedRigidbody;
            gameObject = rb != null ? rb.gameObject : other.gameObject;
            contacts = new[] { new ContactPoint(point, other) };
        }

        /// The other object (its Rigidbody's object when it has one).
        public GameObject gameObject { get; }
        public ContactPoint[] contacts { get; }
    }

    public struct ContactPoint
    {
        internal ContactPoint(Vector3 point, Collider otherCollider)
        {
            this.point = point; this.otherCollider = otherCollider;
        }

        /// On the surface of the other collider.
        public Vector3 point { get; }
        public Collider otherCollider { get; }
    }
}
