// Stand-in for the Unity engine (UnityEngine.Physics): a plain physics step and a sphere cast.
// Physics.Simulate(dt) (the engine calls it after each FixedUpdate step):
//  - moves every non-kinematic Rigidbody by its velocity (and turns it by its angularVelocity), in sub-steps short
//    enough that a fast sphere does not pass through a thin box;
//  - finds touching pairs among the enabled colliders of live objects (spheres and boxes; boxes rotated with their
//    transform, scales applied). A pair is checked only when at least one side has a Rigidbody, as in the engine,
//    and not when the two layers were set apart with IgnoreLayerCollision or both belong to the same body;
//  - a non-trigger contact reflects a moving sphere's velocity about the contact normal (bouncy, frictionless) and
//    pushes it out of the other collider;
//  - then sends OnCollisionEnter/Stay/Exit(Collision) (non-trigger pairs with at least one non-kinematic body) or
//    OnTriggerEnter/Exit(Collider) (either side a trigger) to both sides' objects with GameObject.SendMessage.
//    A pair that ends because a collider was turned off, deactivated or destroyed ends without a message.
// Physics.SphereCast sweeps a sphere against the enabled colliders on the layers of a mask.
// Engine.Reset clears the contacts and the IgnoreLayerCollision pairs.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        /// Colliders closer than this count as touching.
        internal const float ContactOffset = 0.01f;

        private static readonly bool[,] ignore = new bool[32, 32];
        private static Dictionary<Pair, bool> touching = new Dictionary<Pair, bool>(); // pair -> is a trigger pair

        static Physics()
        {
            Engine.Resetting += () =>
            {
                Array.Clear(ignore, 0, ignore.Length);
                touching.Clear();
            };
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            Physics.ignore[layer1, layer2] = ignore;
            Physics.ignore[layer2, layer1] = ignore;
        }


        // ---------------- shapes ----------------

        internal struct Shape
        {
            public bool box;
            public Vector3 center;
            public Quaternion rot;
            public Vector3 half;     // box half extents
            public float radius;     // sphere radius
            public Vector3 min, max; // world bounds

            public static Shape Sphere(Vector3 c, float r)
            {
                Vector3 e = new Vector3(r, r, r);
                return new Shape { center = c, radius = r, rot = Quaternion.identity, min = c - e, max = c + e };
            }

            public static Shape Box(Vector3 c, Quaternion rot, Vector3 half)
            {
                Vector3 ax = rot * Vector3.right, ay = rot * Vector3.up, az = rot * Vector3.forward;
                Vector3 e = new Vector3(
                    Math.Abs(ax.x) * half.x + Math.Abs(ay.x) * half.y + Math.Abs(az.x) * half.z,
                    Math.Abs(ax.y) * half.x + Math.Abs(ay.y) * half.y + Math.Abs(az.y) * half.z,
                    Math.Abs(ax.z) * half.x + Math.Abs(ay.z) * half.y + Math.Abs(az.z) * half.z);
                return new Shape { box = true, center = c, rot = rot, half = half, min = c - e, max = c + e };
            }

            public void Move(Vector3 d) { center += d; min += d; max += d; }

            /// Closest point of the shape to p (p itself when inside), and whether p is inside.
            public Vector3 Closest(Vector3 p, out bool inside)
            {
                if (!box)
                {
                    Vector3 d = p - center;
                    float m = d.magnitude;
                    inside = m <= radius;
                    return inside ? p : center + d * (radius / m);
                }
                Vector3 l = Quaternion.Inverse(rot) * (p - center);
                Vector3 q = new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
                inside = q.x == l.x && q.y == l.y && q.z == l.z;
                return center + rot * q;
            }

            /// Outward normal of the box face nearest to p (p in or on the box).
            public Vector3 FaceNormal(Vector3 p, out float depth)
            {
                Vector3 l = Quaternion.Inverse(rot) * (p - center);
                int axis = 0; float sign = 1f; depth = float.MaxValue;
                for (int i = 0; i < 3; i++)
                {
                    float dp = half[i] - l[i], dn = l[i] + half[i];
                    if (dp < depth) { depth = dp; axis = i; sign = 1f; }
                    if (dn < depth) { depth = dn; axis = i; sign = -1f; }
                }
                Vector3 n = Vector3.zero;
                n[axis] = sign;
                return rot * n;
            }
        }

        private struct Contact
        {
            public Vector3 point;   // on b's surface
            public Vector3 normal;  // from b toward a
            public float separation;
        }

        // unordered pair of colliders, compared by reference
        private struct Pair : IEquatable<Pair>
        {
            public Collider a, b;
            public Pair(Collider a, Collider b) { this.a = a; this.b = b; }
            public bool Equals(Pair o) =>
                (ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b)) || (ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a));
            public override bool Equals(object o) => o is Pair p && Equals(p);
            public override int GetHashCode() => RuntimeHelpers.GetHashCode(a) ^ RuntimeHelpers.GetHashCode(b);
        }

        private static bool Overlap(Shape s, Shape o) =>
            s.min.x <= o.max.x + ContactOffset && o.min.x <= s.max.x + ContactOffset &&
            s.min.y <= o.max.y + ContactOffset && o.min.y <= s.max.y + ContactOffset &&
            s.min.z <= o.max.z + ContactOffset && o.min.z <= s.max.z + ContactOffset;

        // contact of a with b; false when they are apart by more than the contact offset
        private static bool Touch(Shape a, Shape b, out Contact c)
        {
            c = default(Contact);
            if (!a.box && !b.box)
            {
                Vector3 d = a.center - b.center;
                float m = d.magnitude;
                c.separation = m - a.radius - b.radius;
                if (c.separation > ContactOffset) return false;
                c.normal = m > 1e-6f ? d / m : Vector3.up;
                c.point = b.center + c.normal * b.radius;
                return true;
            }
            if (!a.box) return SphereBox(a, b, out c);
            if (!b.box)
            {
                if (!SphereBox(b, a, out c)) return false;
                c.normal = -c.normal;                            // from the sphere b toward the box a
                c.point = b.center + c.normal * b.radius;        // on the sphere's surface
                return true;
            }
            return BoxBox(a, b, out c);
        }

        private static bool SphereBox(Shape s, Shape b, out Contact c)
        {
            c = default(Contact);
            bool inside;
            Vector3 q = b.Closest(s.center, out inside);
            if (inside)
            {
                float depth;
                c.normal = b.FaceNormal(s.center, out depth);
                c.separation = -depth - s.radius;
                c.point = s.center + c.normal * depth;
                return true;
            }
            Vector3 d = s.center - q;
            float m = d.magnitude;
            c.separation = m - s.radius;
            if (c.separation > ContactOffset) return false;
            c.normal = d / m;
            c.point = q;
            return true;
        }

        // separating-axis test of two boxes; the contact point is midway between the centres
        private static bool BoxBox(Shape a, Shape b, out Contact c)
        {
            c = default(Contact);
            Vector3[] ea = { a.rot * Vector3.right, a.rot * Vector3.up, a.rot * Vector3.forward };
            Vector3[] eb = { b.rot * Vector3.right, b.rot * Vector3.up, b.rot * Vector3.forward };
            Vector3 t = a.center - b.center;
            float best = float.MaxValue;
            Vector3 bestAxis = Vector3.up;
            for (int k = 0; k < 15; k++)
            {
                Vector3 axis = k < 3 ? ea[k] : k < 6 ? eb[k - 3] : Vector3.Cross(ea[(k - 6) / 3], eb[(k - 6) % 3]);
                float len = axis.magnitude;
                if (len < 1e-5f) continue;
                axis /= len;
                float ra = 0f, rb = 0f;
                for (int i = 0; i < 3; i++)
                {
                    ra += Math.Abs(Vector3.Dot(ea[i], axis)) * a.half[i];
                    rb += Math.Abs(Vector3.Dot(eb[i], axis)) * b.half[i];
                }
                float dist = Vector3.Dot(t, axis);
                float overlap = ra + rb - Math.Abs(dist);
                if (overlap < -ContactOffset) return false;
                if (overlap < best) { best = overlap; bestAxis = dist >= 0f ? axis : -axis; }
            }
            c.separation = -best;
            c.normal = bestAxis;
            c.point = (a.center + b.center) * 0.5f;
            return true;
        }

        // ---------------- the step ----------------

        private class Item
        {
            public Collider col;
            public Rigidbody rb;
            public bool dynamic;     // has a non-kinematic body
            public int layer;
            public Shape shape;
        }

        public static void Simulate(float dt)
        {
            // one look over the live components: the bodies, and the enabled colliders (those with a body first,
            // then the static ones)
            List<Rigidbody> bodies = new List<Rigidbody>();
            List<Item> items = new List<Item>();
            List<Item> statics = new List<Item>();
            foreach (Component c in Object.FindObjectsOfType<Component>())
            {
                if (c is Rigidbody body) { bodies.Add(body); continue; }
                if (!(c is Collider col) || !col.enabled) continue;
                Rigidbody rb = col.attachedRigidbody;
                Item it = new Item { col = col, rb = rb, dynamic = rb != null && !rb.isKinematic, layer = col.gameObject.layer & 31 };
                it.shape = col.GetShape();
                (rb != null ? items : statics).Add(it);
            }
            int withBody = items.Count;
            items.AddRange(statics);

            // sub-steps: a moving body advances at most half its smallest collider size per sub-step
            int steps = 1;
            foreach (Item it in items)
            {
                if (!it.dynamic) continue;
                float size = it.shape.box ? Math.Min(it.shape.half.x, Math.Min(it.shape.half.y, it.shape.half.z)) : it.shape.radius;
                if (size < 0.01f) size = 0.01f;
                float travel = it.rb.velocity.magnitude * dt;
                steps = Math.Max(steps, (int)Math.Ceiling(travel / (size * 0.5f)));
            }
            steps = Math.Min(steps, 32);
            float h = dt / steps;

            Dictionary<Pair, Contact> found = new Dictionary<Pair, Contact>();
            Dictionary<Pair, bool> kinds = new Dictionary<Pair, bool>();
            for (int s = 0; s < steps; s++)
            {
                foreach (Rigidbody rb in bodies)
                {
                    if (rb.isKinematic) continue;
                    Transform t = rb.transform;
                    if (rb.velocity != Vector3.zero) t.position = t.position + rb.velocity * h;
                    Vector3 w = rb.angularVelocity;
                    if (w != Vector3.zero) t.rotation = Quaternion.AngleAxis(w.magnitude * h * Mathf.Rad2Deg, w) * t.rotation;
                }
                for (int i = 0; i < withBody; i++)
                {
                    if (items[i].dynamic) items[i].shape = items[i].col.GetShape();
                }
                for (int i = 0; i < withBody; i++)
                {
                    Item a = items[i];
                    for (int j = i + 1; j < items.Count; j++)
                    {
                        Item b = items[j];
                        if (a.rb != null && ReferenceEquals(a.rb, b.rb)) continue;
                        if (ignore[a.layer, b.layer]) continue;
                        if (!Overlap(a.shape, b.shape)) continue;
                        Contact c;
                        if (!Touch(a.shape, b.shape, out c)) continue;
                        bool trigger = a.col.isTrigger || b.col.isTrigger;
                        Pair p = new Pair(a.col, b.col);
                        if (!found.ContainsKey(p)) { found[p] = c; kinds[p] = trigger; }
                        if (trigger) continue;
                        Respond(a, b, c);
                    }
                }
            }

            // messages
            Dictionary<Pair, bool> previous = touching;
            touching = kinds;
            foreach (KeyValuePair<Pair, Contact> kv in found)
            {
                Pair p = kv.Key;
                bool trigger = kinds[p];
                bool was = previous.ContainsKey(p);
                if (trigger)
                {
                    if (!was) SendTrigger(p, "OnTriggerEnter");
                }
                else if (HasDynamic(p))
                {
                    SendCollision(p, kv.Value, was ? "OnCollisionStay" : "OnCollisionEnter");
                }
            }
            foreach (KeyValuePair<Pair, bool> kv in previous)
            {
                Pair p = kv.Key;
                if (touching.ContainsKey(p)) continue;
                if (!Usable(p.a) || !Usable(p.b)) continue;   // ended by disabling or destroying: no message
                if (kv.Value) SendTrigger(p, "OnTriggerExit");
                else if (HasDynamic(p)) SendCollision(p, new Contact { point = (p.a.transform.position + p.b.transform.position) * 0.5f }, "OnCollisionExit");
            }
        }

        private static bool Usable(Collider c) =>
            c != null && c.enabled && c.gameObject.activeInHierarchy;

        private static bool HasDynamic(Pair p)
        {
            Rigidbody ra = p.a.attachedRigidbody, rb = p.b.attachedRigidbody;
            return (ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic);
        }

        // a moving sphere bounces off and is pushed out; two moving spheres share the push
        private static void Respond(Item a, Item b, Contact c)
        {
            bool ma = a.dynamic && !a.shape.box, mb = b.dynamic && !b.shape.box;
            if (!ma && !mb) return;
            if (ma)
            {
                Vector3 v = a.rb.velocity;
                if (Vector3.Dot(v, c.normal) < 0f) a.rb.velocity = Vector3.Reflect(v, c.normal);
            }
            if (mb)
            {
                Vector3 v = b.rb.velocity;
                if (Vector3.Dot(v, -c.normal) < 0f) b.rb.velocity = Vector3.Reflect(v, -c.normal);
            }
            if (c.separation < 0f)
            {
                float depth = -c.separation;
                if (ma && mb) { Push(a, c.normal * (depth * 0.5f)); Push(b, -c.normal * (depth * 0.5f)); }
                else if (ma) Push(a, c.normal * depth);
                else Push(b, -c.normal * depth);
            }
        }

        private static void Push(Item it, Vector3 d)
        {
            Transform t = it.rb.transform;
            t.position = t.position + d;
            it.shape.Move(d);
        }

        private static void SendTrigger(Pair p, string message)
        {
            foreach (GameObject g in Receivers(p.a)) g.SendMessage(message, p.b);
            foreach (GameObject g in Receivers(p.b)) g.SendMessage(message, p.a);
        }

        private static void SendCollision(Pair p, Contact c, string message)
        {
            Collision toA = new Collision(p.b, c.point);
            Collision toB = new Collision(p.a, c.point - c.normal * Math.Max(0f, c.separation));
            foreach (GameObject g in Receivers(p.a)) g.SendMessage(message, toA);
            foreach (GameObject g in Receivers(p.b)) g.SendMessage(message, toB);
        }

        // the collider's object, and its body's object when that is another one
        private static List<GameObject> Receivers(Collider c)
        {
            List<GameObject> list = new List<GameObject>(2);
            if (c == null) return list;
            list.Add(c.gameObject);
            Rigidbody rb = c.attachedRigidbody;
            if (rb != null && !ReferenceEquals(rb.gameObject, c.gameObject)) list.Add(rb.gameObject);
            return list;
        }

        // ---------------- casts ----------------

        /// Sweeps a sphere along the ray; colliders the sphere already overlaps at the start are not hit (as in the engine).
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            bool any = false;
            float best = maxDistance;
            foreach (Collider col in Object.FindObjectsOfType<Collider>())
            {
                if (!col.enabled) continue;
                if ((layerMask & (1 << col.gameObject.layer)) == 0) continue;
                Shape s = col.GetShape();
                float t; Vector3 point, normal;
                if (!CastShape(s, ray.origin, ray.direction, radius, best, out t, out point, out normal)) continue;
                if (any && t >= best) continue;
                any = true;
                best = t;
                hitInfo = new RaycastHit { collider = col, distance = t, point = point, normal = normal };
            }
            return any;
        }

        private static bool CastShape(Shape s, Vector3 o, Vector3 d, float r, float maxDistance, out float t, out Vector3 point, out Vector3 normal)
        {
            t = 0f; point = Vector3.zero; normal = Vector3.zero;
            bool inside;
            Vector3 q0 = s.Closest(o, out inside);
            if (r > 0f ? (inside || (o - q0).magnitude <= r + 1e-4f) : inside) return false;   // starts overlapping
            if (!s.box)
            {
                float R = s.radius + r;
                Vector3 m = o - s.center;
                float bq = Vector3.Dot(m, d), cq = Vector3.Dot(m, m) - R * R;
                float disc = bq * bq - cq;
                if (disc < 0f) return false;
                t = -bq - (float)Math.Sqrt(disc);
                if (t < 0f || t > maxDistance) return false;
                Vector3 cpos = o + d * t;
                normal = (cpos - s.center).normalized;
                point = s.center + normal * s.radius;
                return true;
            }
            // box: slab test on the box grown by r, then march the sphere to the rounded surface
            Quaternion inv = Quaternion.Inverse(s.rot);
            Vector3 lo = inv * (o - s.center), ld = inv * d;
            float t0 = 0f, t1 = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float e = s.half[i] + r;
                if (Math.Abs(ld[i]) < 1e-9f)
                {
                    if (lo[i] < -e || lo[i] > e) return false;
                    continue;
                }
                float ta = (-e - lo[i]) / ld[i], tb = (e - lo[i]) / ld[i];
                if (ta > tb) { float x = ta; ta = tb; tb = x; }
                t0 = Math.Max(t0, ta); t1 = Math.Min(t1, tb);
                if (t0 > t1) return false;
            }
            if (t0 > maxDistance) return false;
            t = t0;
            for (int k = 0; k < 100; k++)
            {
                Vector3 p = o + d * t;
                Vector3 q = s.Closest(p, out inside);
                float gap = inside ? -1f : (p - q).magnitude - r;
                if (gap < 1e-4f)
                {
                    point = q;
                    float depth;
                    Vector3 diff = p - q;
                    normal = diff.magnitude > 1e-3f ? diff.normalized : s.FaceNormal(q, out depth);
                    return t <= maxDistance;
                }
                t += gap;
                if (t > t1 + 1e-3f || t > maxDistance) return false;
            }
            return false;
        }
    }
}
