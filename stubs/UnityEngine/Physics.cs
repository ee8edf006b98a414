// Stand-in for Unity's engine: rigidbodies, box colliders, triggers and collisions, raycasts, cameras.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        internal Vector3 dv;
        public Vector3 velocity { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1;
        public void AddForce(Vector3 force)
        {
            float dt = Time.fixedDeltaTime;
            dv += force * (dt / mass);
        }
    }

    public class Collider : Component
    {
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody
        {
            get { for (var t = transform; t != null; t = t._parent) { var r = t.gameObject.GetComponent<Rigidbody>(); if (r != null) return r; } return null; }
        }
        /// <summary>
        /// A collider that is not a BoxCollider has no extent here and is treated as a single point
        /// at the transform's position, whereas Unity gives each collider type its own shape.
        /// </summary>
        internal virtual (Vector3 min, Vector3 max) Box() => (transform.position, transform.position);
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
        internal override (Vector3 min, Vector3 max) Box()
        {
            // The box stays axis-aligned in world space: only its centre is rotated, and the
            // rotation never turns the box itself as it would in Unity. For example, a 2×1×1 box
            // rotated 90° about y still spans 2 along x.
            var c = transform.TransformPoint(center);
            var s = Vector3.Scale(size, transform.lossyScale) / 2;
            s = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
            return (c - s, c + s);
        }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider.attachedRigidbody?.transform ?? collider.transform;
    }

    public struct Ray
    {
        public Vector3 origin { get; set; }
        Vector3 dir;
        public Vector3 direction { get => dir; set => dir = value.normalized; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        static float acc;
        static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>(), triggers = new HashSet<(Collider, Collider)>();
        internal static void Reset() { acc = 0; contacts.Clear(); triggers.Clear(); gravity = new Vector3(0, -9.81f, 0); }

        static IEnumerable<Collider> Live() => Engine.others.OfType<Collider>().Where(c => !c.dead && c.gameObject.activeInHierarchy);

        internal static void Simulate()
        {
            acc = Math.Min(acc + Time.deltaTime, 0.34f);
            while (acc >= Time.fixedDeltaTime - 1e-6f) { acc -= Time.fixedDeltaTime; Engine.FixedStep(); Step(Time.fixedDeltaTime); }
        }

        static float Overlap(Vector3 amin, Vector3 amax, Vector3 bmin, Vector3 bmax, int i) => Math.Min(Get(amax, i), Get(bmax, i)) - Math.Max(Get(amin, i), Get(bmin, i));
        static float Get(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
        static Vector3 Axis(int i, float d) => i == 0 ? new Vector3(d, 0, 0) : i == 1 ? new Vector3(0, d, 0) : new Vector3(0, 0, d);

        static void Step(float dt)
        {
            var bodies = Engine.others.OfType<Rigidbody>().Where(r => !r.dead && r.gameObject.activeInHierarchy).ToList();
            if (bodies.Count == 0 && triggers.Count + contacts.Count == 0) return;
            var cols = Live().ToList();
            var owner = cols.ToDictionary(c => c, c => c.attachedRigidbody);
            foreach (var rb in bodies)
            {
                var v = rb.velocity + rb.dv + (rb.useGravity ? gravity * dt : Vector3.zero);
                rb.dv = Vector3.zero;
                rb.velocity = v;
                rb.transform.position += v * dt;
            }
            var nc = new HashSet<(Collider, Collider)>();
            var nt = new HashSet<(Collider, Collider)>();
            foreach (var rb in bodies)
                foreach (var a in cols.Where(c => owner[c] == rb))
                    foreach (var b in cols)
                    {
                        if (owner[b] == rb) continue;
                        var (amin, amax) = a.Box(); var (bmin, bmax) = b.Box();
                        float ox = Overlap(amin, amax, bmin, bmax, 0), oy = Overlap(amin, amax, bmin, bmax, 1), oz = Overlap(amin, amax, bmin, bmax, 2);
                        if (a.isTrigger || b.isTrigger)
                        {
                            if (ox > 0 && oy > 0 && oz > 0) nt.Add(a.id < b.id ? (a, b) : (b, a));
                            continue;
                        }
                        if (ox < -1e-3f || oy < -1e-3f || oz < -1e-3f) continue;
                        if (ox > 0 && oy > 0 && oz > 0)
                        {
                            int ax = ox <= oy && ox <= oz ? 0 : oy <= oz ? 1 : 2;
                            float pen = ax == 0 ? ox : ax == 1 ? oy : oz;
                            float dir = Get(amin + amax, ax) >= Get(bmin + bmax, ax) ? 1 : -1;
                            rb.transform.position += Axis(ax, dir * pen);
                            var v = rb.velocity;
                            if (Get(v, ax) * dir < 0) rb.velocity = v - Axis(ax, Get(v, ax));
                        }
                        nc.Add(a.id < b.id ? (a, b) : (b, a));
                    }
            var oldT = triggers; var oldC = contacts;
            triggers = nt; contacts = nc;
            // Only enter events are produced: pairs that stay in contact or separate send nothing,
            // unlike Unity, which also sends OnTriggerStay/Exit and OnCollisionStay/Exit.
            foreach (var (a, b) in nt.Where(p => !oldT.Contains(p)).ToList()) { Send(a, Engine.M.OnTriggerEnter, b); Send(b, Engine.M.OnTriggerEnter, a); }
            foreach (var (a, b) in nc.Where(p => !oldC.Contains(p)).ToList())
            {
                Send(a, Engine.M.OnCollisionEnter, new Collision { collider = b });
                Send(b, Engine.M.OnCollisionEnter, new Collision { collider = a });
            }
        }

        static void Send(Collider c, Engine.M m, object arg)
        {
            if (c.dead) return;
            var go = c.gameObject;
            Engine.Message(go, m, arg);
            var rb = c.attachedRigidbody;
            if (rb != null && rb.gameObject != go) Engine.Message(rb.gameObject, m, arg);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            hitInfo = default;
            bool any = false;
            foreach (var c in Live())
            {
                var (mn, mx) = c.Box();
                float t0 = 0, t1 = maxDistance; int ax = -1;
                for (int i = 0; i < 3 && t0 <= t1; i++)
                {
                    float o = Get(ray.origin, i), d = Get(ray.direction, i), lo = Get(mn, i), hi = Get(mx, i);
                    if (Math.Abs(d) < 1e-8f) { if (o < lo || o > hi) t0 = float.MaxValue; continue; }
                    float a = (lo - o) / d, b = (hi - o) / d;
                    if (a > b) (a, b) = (b, a);
                    if (a > t0) { t0 = a; ax = i; }
                    if (b < t1) t1 = b;
                }
                if (t0 > t1 || ax < 0 || (any && t0 >= hitInfo.distance)) continue;
                any = true;
                hitInfo = new RaycastHit { collider = c, distance = t0 };
            }
            return any;
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = 0.3f;
        public float aspect => Screen.width / (float)Screen.height;
        public static Camera main => Engine.others.OfType<Camera>().FirstOrDefault(c => !c.dead && c.enabled && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera"));
        float HalfH(float z) => z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var r = Quaternion.Inverse(transform.rotation) * (p - transform.position); float h = HalfH(r.z);
            return new Vector3(0.5f + r.x / (2 * h * aspect), 0.5f + r.y / (2 * h), r.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p) { var v = WorldToViewportPoint(p); return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z); }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = HalfH(v.z);
            return transform.position + transform.rotation * new Vector3((v.x - 0.5f) * 2 * h * aspect, (v.y - 0.5f) * 2 * h, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(new Vector3(s.x / Screen.width, s.y / Screen.height, s.z));
        public Ray ScreenPointToRay(Vector3 s)
        {
            var o = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane));
            return new Ray(o, o - transform.position);
        }
    }
}
