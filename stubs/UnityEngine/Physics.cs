// Stand-in for Unity's engine API: plain physics. Rigidbodies move by their velocity with linear drag; there is no
// gravity (an underwater game) and no collision response. Colliders are spheres and world-axis boxes (rotation
// ignored, sizes scaled by lossyScale); each step sends trigger enter/exit and collision enter messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8
    }

    /// angularVelocity is kept as set; FreezePosition constraints stop motion along their axes.
    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public float mass = 1, drag;
        public bool isKinematic;
        public RigidbodyConstraints constraints;

        /// Changes velocity at once; kinematic bodies ignore forces.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode) {
                case ForceMode.Force: velocity += force / mass * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                default: velocity += force; break;
            }
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true, isTrigger;

        /// The Rigidbody on this object or the nearest parent that has one.
        public Rigidbody attachedRigidbody
        {
            get {
                for (var t = transform; t is not null; t = t.parent) { var r = t.GetComponent<Rigidbody>(); if (r is not null) return r; }
                return null;
            }
        }

        public Bounds bounds { get { var s = Shape(); return new Bounds(s.c, s.box ? s.e * 2 : Vector3.one * (s.r * 2)); } }
        public Vector3 ClosestPoint(Vector3 position) => Shape().Closest(position);
        internal abstract Physics.Shape Shape();
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override Physics.Shape Shape()
        {
            var s = Vector3.Scale(size, transform.lossyScale) / 2;
            return new Physics.Shape { box = true, c = transform.TransformPoint(center), e = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) };
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Physics.Shape Shape()
        {
            var l = transform.lossyScale;
            return new Physics.Shape { c = transform.TransformPoint(center), r = radius * Math.Max(Math.Abs(l.x), Math.Max(Math.Abs(l.y), Math.Abs(l.z))) };
        }
    }

    /// What OnCollisionEnter gets about the other side.
    public class Collision
    {
        public Collider collider { get; }
        public Rigidbody rigidbody { get; }
        public GameObject gameObject { get; }
        public Transform transform => gameObject.transform;
        internal Collision(Collider other)
        {
            collider = other;
            rigidbody = other.attachedRigidbody;
            gameObject = rigidbody is not null ? rigidbody.gameObject : other.gameObject;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        /// A collider in world space: box (center c, half extents e) or sphere (center c, radius r).
        internal struct Shape
        {
            internal bool box;
            internal Vector3 c, e;
            internal float r;

            internal Vector3 Closest(Vector3 p)
            {
                if (box) return new Vector3(Mathf.Clamp(p.x, c.x - e.x, c.x + e.x), Mathf.Clamp(p.y, c.y - e.y, c.y + e.y), Mathf.Clamp(p.z, c.z - e.z, c.z + e.z));
                var d = p - c;
                return d.sqrMagnitude <= r * r ? p : c + d.normalized * r;
            }

            internal bool Overlaps(Shape o)
            {
                if (box && o.box)
                    return Math.Abs(c.x - o.c.x) < e.x + o.e.x && Math.Abs(c.y - o.c.y) < e.y + o.e.y && Math.Abs(c.z - o.c.z) < e.z + o.e.z;
                if (box) return o.Overlaps(this);
                if (o.box) return (o.Closest(c) - c).sqrMagnitude < r * r;
                return (o.c - c).sqrMagnitude < (r + o.r) * (r + o.r);
            }

            /// Distance along a unit direction to the surface; rays starting inside hit nothing (as in Unity).
            internal bool Ray(Vector3 o, Vector3 d, out float t)
            {
                t = 0;
                if (!box) {
                    var oc = o - c;
                    float b = Vector3.Dot(oc, d), q = oc.sqrMagnitude - r * r, disc = b * b - q;
                    if (q <= 0 || disc < 0) return false;
                    t = -b - (float)Math.Sqrt(disc);
                    return t >= 0;
                }
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                for (int i = 0; i < 3; i++) {
                    float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                    float lo = (i == 0 ? c.x - e.x : i == 1 ? c.y - e.y : c.z - e.z) - oi, hi = lo + 2 * (i == 0 ? e.x : i == 1 ? e.y : e.z);
                    if (Math.Abs(di) < 1e-9f) { if (lo > 0 || hi < 0) return false; continue; }
                    float t1 = lo / di, t2 = hi / di;
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                t = near;
                return near <= far && near >= 0;
            }
        }

        /// Touching pairs of the last step (colliders in creation order).
        internal static readonly List<(Collider a, Collider b)> contacts = new List<(Collider, Collider)>();

        static bool Usable(Collider c) => !c.destroyed && c.enabled && c.gameObject.activeInHierarchy;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = -5)
        {
            hitInfo = default;
            var d = direction.normalized;
            if (d.sqrMagnitude == 0) return false;
            float best = maxDistance;
            foreach (var c in EngineLoop.comps.OfType<Collider>())
                if (Usable(c) && (layerMask & (1 << c.gameObject.layer)) != 0 && c.Shape().Ray(origin, d, out var t) && t <= best) {
                    best = t;
                    hitInfo = new RaycastHit { collider = c, point = origin + d * t, distance = t };
                }
            return hitInfo.collider is not null;
        }

        /// Step (3) of a frame: move bodies, then send messages for pairs that started/stopped touching. Pairs need a
        /// Rigidbody on at least one side and not the same one on both; a pair whose collider is disabled, deactivated or
        /// destroyed is dropped silently (no exit message, as in Unity).
        internal static void Step()
        {
            float dt = Time.fixedDeltaTime;
            foreach (var rb in EngineLoop.comps.OfType<Rigidbody>().ToArray()) {
                if (rb.destroyed || rb.isKinematic || !rb.gameObject.activeInHierarchy) continue;
                var v = rb.velocity * Math.Max(0, 1 - rb.drag * dt);
                if ((rb.constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
                if ((rb.constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
                if ((rb.constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
                rb.velocity = v;
                rb.transform.position += v * dt;
            }

            var cols = EngineLoop.comps.OfType<Collider>().Where(Usable).ToArray();
            var shapes = cols.Select(c => c.Shape()).ToArray();
            var bodies = cols.Select(c => c.attachedRigidbody).ToArray();
            var now = new List<(Collider a, Collider b)>();
            for (int i = 0; i < cols.Length; i++)
                for (int j = i + 1; j < cols.Length; j++)
                    if ((bodies[i] is not null || bodies[j] is not null) && !ReferenceEquals(bodies[i], bodies[j]) && shapes[i].Overlaps(shapes[j]))
                        now.Add((cols[i], cols[j]));

            var usable = new HashSet<Collider>(cols, ReferenceEqualityComparer.Instance);
            var before = contacts.ToArray();
            contacts.Clear();
            contacts.AddRange(now);
            foreach (var p in before)
                if (!now.Contains(p) && usable.Contains(p.a) && usable.Contains(p.b) && (p.a.isTrigger || p.b.isTrigger))
                    Both(p, "OnTriggerExit");
            foreach (var p in now)
                if (!before.Contains(p)) {
                    if (p.a.isTrigger || p.b.isTrigger) Both(p, "OnTriggerEnter");
                    else {
                        EngineLoop.SendAll(p.a.gameObject, "OnCollisionEnter", new Collision(p.b));
                        EngineLoop.SendAll(p.b.gameObject, "OnCollisionEnter", new Collision(p.a));
                    }
                }
        }

        static void Both((Collider a, Collider b) p, string message)
        {
            EngineLoop.SendAll(p.a.gameObject, message, p.b);
            EngineLoop.SendAll(p.b.gameObject, message, p.a);
        }
    }
}
