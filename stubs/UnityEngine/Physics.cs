// Stand-in for Unity's physics (Physics, Rigidbody, Collider, BoxCollider, MeshCollider, Collision, ContactPoint,
// RaycastHit, ForceMode), plain: every collider is an oriented box; bodies are integrated with gravity, forces and
// drag, pushed out of the boxes they overlap (no friction, no bounce, no spin from contacts); trigger enter/exit
// and OnCollisionEnter messages; raycasts against solid boxes. Physics.Simulate is called by the PlayerLoop.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public float mass = 1, drag, angularDrag = 0.05f, maxAngularVelocity = 7;
        public bool useGravity = true, isKinematic;
        public Rigidbody() { Physics.bodies.Add(this); }

        Vector3 acc, dv, angAcc, dw; // gathered since the last step: per second (forces), and at once

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(Vector3 force, ForceMode mode) { Gather(force, mode, ref acc, ref dv); }
        public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }
        /// <summary>The inertia is taken as the mass (no inertia tensor).</summary>
        public void AddTorque(Vector3 torque, ForceMode mode) { Gather(torque, mode, ref angAcc, ref dw); }

        void Gather(Vector3 v, ForceMode mode, ref Vector3 perSecond, ref Vector3 atOnce)
        {
            if (!float.IsFinite(v.x) || !float.IsFinite(v.y) || !float.IsFinite(v.z)) return; // Unity rejects it (and logs)
            if (mode == ForceMode.Force) perSecond += v / mass;
            else if (mode == ForceMode.Acceleration) perSecond += v;
            else if (mode == ForceMode.Impulse) atOnce += v / mass;
            else atOnce += v;
        }

        /// <summary>One step: gravity and gathered forces, then drag as PhysX applies it, then motion.</summary>
        internal void Integrate(float dt)
        {
            Vector3 gv = acc * dt + dv, gw = angAcc * dt + dw;
            acc = dv = angAcc = dw = Vector3.zero;
            if (isKinematic) return;
            velocity += gv + (useGravity ? Physics.gravity * dt : Vector3.zero);
            velocity *= Mathf.Clamp01(1 - dt * drag);
            angularVelocity = (angularVelocity + gw) * Mathf.Clamp01(1 - dt * angularDrag);
            if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
            var t = transform;
            t.position += velocity * dt;
            float w = angularVelocity.magnitude;
            if (w > 1e-6f) t.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity) * t.rotation;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Collider() { Physics.colliders.Add(this); }

        /// <summary>The box in the object's own space.</summary>
        internal virtual void LocalBox(out Vector3 center, out Vector3 size) { center = Vector3.zero; size = Vector3.one; }

        /// <summary>The nearest Rigidbody on this object or its parents.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var rb = t.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        /// <summary>World axis-aligned bounds of the box.</summary>
        public Bounds bounds
        {
            get
            {
                var b = Physics.BoxOf(this);
                var e = new Vector3(
                    Math.Abs(b.ax.x) * b.e.x + Math.Abs(b.ay.x) * b.e.y + Math.Abs(b.az.x) * b.e.z,
                    Math.Abs(b.ax.y) * b.e.x + Math.Abs(b.ay.y) * b.e.y + Math.Abs(b.az.y) * b.e.z,
                    Math.Abs(b.ax.z) * b.e.x + Math.Abs(b.ay.z) * b.e.y + Math.Abs(b.az.z) * b.e.z);
                return new Bounds(b.c, e * 2);
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = size; }
    }

    /// <summary>No mesh shapes here: the collider is the box center/size (by default a unit box standing on
    /// the object's origin); a scene or prefab may set both.</summary>
    public class MeshCollider : Collider
    {
        public Vector3 center = new Vector3(0, 0.5f, 0);
        public Vector3 size = Vector3.one;

        internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = size; }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
        /// <summary>As Unity: the other body's object, else the other collider's object.</summary>
        public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider.gameObject; } }
        public Transform transform { get { return gameObject.transform; } }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        const float Skin = 0.01f; // bodies this close count as touching (Unity's contact offset)

        /// <summary>World oriented box: center, unit axes, half extents.</summary>
        internal struct Box { public Vector3 c, ax, ay, az, e; }

        sealed class PairComparer : IEqualityComparer<(Collider, Collider)>
        {
            public bool Equals((Collider, Collider) a, (Collider, Collider) b)
            {
                return ReferenceEquals(a.Item1, b.Item1) && ReferenceEquals(a.Item2, b.Item2);
            }
            public int GetHashCode((Collider, Collider) p)
            {
                return RuntimeHelpers.GetHashCode(p.Item1) * 31 + RuntimeHelpers.GetHashCode(p.Item2);
            }
        }

        static HashSet<(Collider, Collider)> triggers = new HashSet<(Collider, Collider)>(new PairComparer());
        static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>(new PairComparer());

        internal static Box BoxOf(Collider col)
        {
            Vector3 c, s;
            col.LocalBox(out c, out s);
            var t = col.transform;
            var q = t.rotation;
            var ls = t.lossyScale;
            return new Box
            {
                c = t.TransformPoint(c), ax = q * Vector3.right, ay = q * Vector3.up, az = q * Vector3.forward,
                e = new Vector3(Math.Abs(s.x * ls.x), Math.Abs(s.y * ls.y), Math.Abs(s.z * ls.z)) * 0.5f
            };
        }

        // every collider and body ever made (they register themselves); the live ones are picked each time
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();

        /// <summary>On an active scene object (not destroyed, not a prefab asset).</summary>
        static bool InScene(Component c) { return !c.destroyed && c.gameObject != null && c.gameObject.Live; }

        static List<Collider> LiveColliders()
        {
            colliders.RemoveAll(c => c.destroyed);
            var list = new List<Collider>();
            foreach (var c in colliders) if (Valid(c)) list.Add(c);
            return list;
        }

        /// <summary>One fixed step: integrates the bodies, pushes non-kinematic bodies out of the solid boxes
        /// they overlap (OnCollisionEnter on new contacts), then sends OnTriggerEnter/OnTriggerExit.</summary>
        public static void Simulate(float dt)
        {
            bodies.RemoveAll(b => b.destroyed);
            foreach (var rb in bodies) if (InScene(rb)) rb.Integrate(dt);

            var all = LiveColliders();
            var owner = new Rigidbody[all.Count];
            for (int i = 0; i < all.Count; i++) owner[i] = all[i].attachedRigidbody;

            // solid contacts
            var nowTouching = new HashSet<(Collider, Collider)>(new PairComparer());
            for (int i = 0; i < all.Count; i++)
            {
                Rigidbody rb = owner[i];
                if (all[i].isTrigger || rb == null || rb.isKinematic) continue;
                Box a = BoxOf(all[i]);
                for (int j = 0; j < all.Count; j++)
                {
                    Rigidbody other = owner[j];
                    if (i == j || all[j].isTrigger || ReferenceEquals(rb, other)) continue;
                    bool otherMoves = other != null && !other.isKinematic;
                    if (otherMoves && j < i) continue; // two moving bodies: handled once, at (min, max)
                    // The project's layer matrix: layer 21 (simulation cars, all on one start spot; the finish slide)
                    // passes through other bodies.
                    if (other != null && (all[i].gameObject.layer == 21 || all[j].gameObject.layer == 21)) continue;
                    Box b = BoxOf(all[j]);
                    Vector3 n;
                    float depth;
                    if (!Overlap(a, b, Skin, out n, out depth)) continue;
                    Resolve(rb, other, n, depth - Skin);
                    nowTouching.Add((all[i], all[j]));
                    if (!contacts.Contains((all[i], all[j])))
                    {
                        Vector3 p = ClosestPoint(b, a.c);
                        SendCollision(all[i], rb, all[j], other, p, n);
                        SendCollision(all[j], other, all[i], rb, p, -n);
                    }
                    a = BoxOf(all[i]); // moved out of b (or by a message)
                }
            }
            contacts = nowTouching;

            // triggers
            var nowIn = new HashSet<(Collider, Collider)>(new PairComparer());
            for (int i = 0; i < all.Count; i++)
            {
                if (!all[i].isTrigger) continue;
                Box a = BoxOf(all[i]);
                for (int j = 0; j < all.Count; j++)
                {
                    if (i == j || (owner[i] == null && owner[j] == null) || ReferenceEquals(owner[i], owner[j])) continue;
                    if (all[j].isTrigger && j < i) continue; // two triggers: one pair
                    Vector3 n;
                    float depth;
                    if (!Overlap(a, BoxOf(all[j]), 0, out n, out depth)) continue;
                    nowIn.Add((all[i], all[j]));
                    if (!triggers.Contains((all[i], all[j]))) SendTrigger("OnTriggerEnter", all[i], all[j]);
                }
            }
            foreach (var pair in triggers)
            {
                if (nowIn.Contains(pair) || !Valid(pair.Item1) || !Valid(pair.Item2)) continue;
                SendTrigger("OnTriggerExit", pair.Item1, pair.Item2);
            }
            triggers = nowIn;
        }

        static bool Valid(Collider c) { return c.enabled && InScene(c); }

        /// <summary>Moves the body (and a moving other one, by mass) out along n and stops their approach as a
        /// perfectly inelastic contact (a static or kinematic other one does not move).</summary>
        static void Resolve(Rigidbody a, Rigidbody b, Vector3 n, float depth)
        {
            float ia = 1 / a.mass, ib = b != null && !b.isKinematic ? 1 / b.mass : 0;
            if (depth > 0) a.transform.position += n * (depth * ia / (ia + ib));
            if (depth > 0 && ib > 0) b.transform.position -= n * (depth * ib / (ia + ib));
            float closing = Vector3.Dot(a.velocity - (ib > 0 ? b.velocity : Vector3.zero), n);
            if (closing >= 0) return;
            float j = -closing / (ia + ib);
            a.velocity += n * (j * ia);
            if (ib > 0) b.velocity -= n * (j * ib);
        }

        static void SendCollision(Collider self, Rigidbody selfBody, Collider other, Rigidbody otherBody, Vector3 p, Vector3 n)
        {
            var coll = new Collision
            {
                collider = other, rigidbody = otherBody,
                contacts = new[] { new ContactPoint { point = p, normal = n } }
            };
            Deliver("OnCollisionEnter", self, selfBody, coll);
        }

        /// <summary>Each side's message goes to its collider's object and to its body's object (if another).</summary>
        static void SendTrigger(string message, Collider a, Collider b)
        {
            Deliver(message, a, a.attachedRigidbody, b);
            Deliver(message, b, b.attachedRigidbody, a);
        }

        static void Deliver(string message, Collider self, Rigidbody body, object arg)
        {
            if (self == null) return;
            var go = self.gameObject;
            go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (body != null && !ReferenceEquals(body.gameObject, go))
                body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }

        static Vector3 Axis(Box b, int i) { return i == 0 ? b.ax : i == 1 ? b.ay : b.az; }

        /// <summary>Separating axis test of two boxes grown by margin; n (unit, from b towards a) and depth
        /// push a out of b.</summary>
        static bool Overlap(Box a, Box b, float margin, out Vector3 n, out float depth)
        {
            n = Vector3.up;
            depth = float.MaxValue;
            Vector3 d = a.c - b.c;
            float ra0 = a.e.magnitude, rb0 = b.e.magnitude;
            if (d.magnitude > ra0 + rb0 + margin) return false;
            for (int k = 0; k < 15; k++)
            {
                Vector3 l = k < 3 ? Axis(a, k) : k < 6 ? Axis(b, k - 3) : Vector3.Cross(Axis(a, (k - 6) / 3), Axis(b, (k - 6) % 3));
                if (k >= 6)
                {
                    if (l.sqrMagnitude < 1e-6f) continue;
                    l = l.normalized;
                }
                float r = Vector3.Dot(d, l);
                float over = Radius(a, l) + Radius(b, l) + margin - Math.Abs(r);
                if (over <= 0) return false;
                if (over < depth - 1e-4f) { depth = over; n = r < 0 ? -l : l; }
            }
            return true;
        }

        static float Radius(Box b, Vector3 l)
        {
            return b.e.x * Math.Abs(Vector3.Dot(b.ax, l)) + b.e.y * Math.Abs(Vector3.Dot(b.ay, l)) + b.e.z * Math.Abs(Vector3.Dot(b.az, l));
        }

        static Vector3 ClosestPoint(Box b, Vector3 p)
        {
            Vector3 d = p - b.c, r = b.c;
            for (int i = 0; i < 3; i++) r += Axis(b, i) * Mathf.Clamp(Vector3.Dot(d, Axis(b, i)), -b.e[i], b.e[i]);
            return r;
        }

        // ---- queries ----

        public static bool Raycast(Ray ray, float maxDistance, int layerMask)
        {
            RaycastHit hit;
            return Raycast(ray, out hit, maxDistance, layerMask);
        }

        /// <summary>Nearest solid box of an active object on a layer in the mask; a box the ray starts in is not hit.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            float best = maxDistance;
            foreach (var col in LiveColliders())
            {
                if (col.isTrigger || (layerMask & (1 << col.gameObject.layer)) == 0) continue;
                Box b = BoxOf(col);
                Vector3 o = ray.origin - b.c, dir = ray.direction, normal = Vector3.zero;
                float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    Vector3 axis = Axis(b, i);
                    float oi = Vector3.Dot(o, axis), di = Vector3.Dot(dir, axis), e = b.e[i];
                    if (Math.Abs(di) < 1e-9f) { miss = Math.Abs(oi) > e; continue; }
                    float t1 = (-e - oi) / di, t2 = (e - oi) / di;
                    if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                    if (t1 > tmin) { tmin = t1; normal = di > 0 ? -axis : axis; }
                    tmax = Math.Min(tmax, t2);
                    miss = tmin > tmax;
                }
                if (miss || tmin < 0 || tmin > best) continue;
                best = tmin;
                found = true;
                hitInfo = new RaycastHit { point = ray.GetPoint(tmin), normal = normal, distance = tmin, collider = col };
            }
            return found;
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo)
        {
            return Linecast(start, end, out hitInfo, DefaultRaycastLayers);
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
        {
            return Raycast(new Ray(start, end - start), out hitInfo, (end - start).magnitude, layerMask);
        }
    }
}
