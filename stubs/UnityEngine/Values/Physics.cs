// Stand-in for UnityEngine (Unity engine core): colliders, Rigidbody and Physics queries over the colliders that exist; bodies move by their velocities and triggers send their messages, no collision response.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal bool Live => enabled && !isDestroyed && gameObject != null && gameObject.activeInHierarchy;

        /// <summary>The world-space box around the collider.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        internal bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!Live || !Intersect(ray, out float d, out Vector3 n) || d > maxDistance)
                return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(d), normal = n, distance = d, collider = this };
            return true;
        }

        /// <summary>A ray that starts inside a collider does not hit it, as in the engine.</summary>
        internal virtual bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            normal = -ray.direction;
            return bounds.IntersectRay(ray, out distance) && distance > 0f;
        }

        internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            Matrix4x4 m = t.localToWorldMatrix;
            var b = new Bounds(m.MultiplyPoint3x4(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(m.MultiplyPoint3x4(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds => WorldBox(transform, center, size);

        /// <summary>Exact for rotated and scaled boxes: the test runs in the box's own space.</summary>
        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            normal = Vector3.zero;
            distance = 0f;
            Vector3 o = transform.InverseTransformPoint(ray.origin), e = transform.InverseTransformPoint(ray.origin + ray.direction);
            var local = new Ray(o, e - o);
            if (!new Bounds(center, size).IntersectRay(local, out float ld) || ld <= 0f)
                return false;
            Vector3 lp = local.GetPoint(ld), wp = transform.TransformPoint(lp);
            distance = Vector3.Distance(ray.origin, wp);
            Vector3 rel = lp - center, h = size * 0.5f;
            int axis = 0;
            float best = -1f;
            for (int i = 0; i < 3; i++)
            {
                float f = h[i] > 0f ? Mathf.Abs(rel[i]) / h[i] : 1f;
                if (f > best)
                {
                    best = f;
                    axis = i;
                }
            }
            var ln = Vector3.zero;
            ln[axis] = Mathf.Sign(rel[axis]);
            normal = transform.TransformDirection(ln).normalized;
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        private float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            }
        }

        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * (2f * WorldRadius));

        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            Vector3 c = transform.TransformPoint(center), oc = ray.origin - c;
            float r = WorldRadius, b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - r * r, disc = b * b - q;
            distance = 0f;
            normal = Vector3.zero;
            if (disc < 0f || q <= 0f || b > 0f)
                return false;
            distance = -b - Mathf.Sqrt(disc);
            normal = (ray.GetPoint(distance) - c).normalized;
            return true;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float maxAngularVelocity { get; set; } = 7f;
        public bool isKinematic { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }

        public Vector3 position { get => transform.position; set => transform.position = value; }

        private Vector3 Change(Vector3 f, ForceMode mode) => mode switch
        {
            ForceMode.Force => f / mass * Time.fixedDeltaTime,
            ForceMode.Acceleration => f * Time.fixedDeltaTime,
            ForceMode.Impulse => f / mass,
            _ => f
        };

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (!isKinematic)
                velocity += Change(force, mode);
        }

        private void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (isKinematic)
                return;
            // Torque is divided by mass, not by the inertia tensor as in Unity, so the body's
            // shape does not affect how fast it turns.
            Vector3 w = angularVelocity + Change(torque, mode);
            angularVelocity = w.magnitude > maxAngularVelocity ? w.normalized * maxAngularVelocity : w;
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - transform.position, force), mode);
        }

        /// <summary>One fixed step: the velocities are damped by the drags, then move and turn the body (world axis, radians per second).</summary>
        internal void Step(float dt)
        {
            if (isKinematic)
                return;
            // Gravity is never applied here; Unity adds Physics.gravity on each step to
            // non-kinematic bodies that use gravity.
            velocity *= 1f / (1f + drag * dt);
            angularVelocity *= 1f / (1f + angularDrag * dt);
            transform.position += velocity * dt;
            float speed = angularVelocity.magnitude;
            if (speed > 0f)
                transform.rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, angularVelocity / speed) * transform.rotation;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public struct ContactPoint
    {
        public Vector3 point { get; }
    }

    /// <summary>What OnCollision* receives.</summary>
    public class Collision
    {
        private readonly ContactPoint[] contactPoints;

        public Collider collider { get; }
        public ContactPoint GetContact(int index) => contactPoints[index];
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;

        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// The fixed step's simulation: the bodies move, then each pair of overlapping colliders of which one is a trigger
        /// and one has a body sends OnTriggerEnter, OnTriggerStay while it lasts and OnTriggerExit when it ends.
        /// </summary>
        internal static void Step(float dt)
        {
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
                body.Step(dt);
            Collider[] live = Object.FindObjectsOfType<Collider>().Where(c => c.Live).ToArray();
            Rigidbody[] bodies = live.Select(c => c.GetComponentInParent<Rigidbody>()).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Length; i++)
            {
                for (int j = i + 1; j < live.Length; j++)
                {
                    // Overlap is judged by axis-aligned world boxes, so rotated boxes and spheres
                    // can report a trigger contact before their shapes touch; Unity tests the real
                    // shapes.
                    if ((live[i].isTrigger || live[j].isTrigger) && (bodies[i] != null || bodies[j] != null) && bodies[i] != bodies[j]
                        && live[i].bounds.Intersects(live[j].bounds))
                        now.Add((live[i], live[j]));
                }
            }
            var ended = touching;
            touching = now;
            foreach (var pair in now)
                SendTrigger(pair, ended.Remove(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in ended)
                SendTrigger(pair, "OnTriggerExit");
        }

        private static void SendTrigger((Collider a, Collider b) pair, string message)
        {
            if (pair.a.gameObject != null && pair.a.gameObject.activeInHierarchy)
                EngineLoop.SendMessage(pair.a.gameObject, message, pair.b, false);
            if (pair.b.gameObject != null && pair.b.gameObject.activeInHierarchy)
                EngineLoop.SendMessage(pair.b.gameObject, message, pair.a, false);
        }

        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            return Object.FindObjectsOfType<Collider>().Where(c => c.Live && (layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger));
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Candidates(layerMask, q))
                if (c.Raycast(ray, out RaycastHit h, maxDistance))
                    hits.Add(h);
            // Hits are sorted nearest first here, whereas Unity's RaycastAll returns them in no
            // defined order.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] all = RaycastAll(ray, maxDistance, layerMask, q);
            hitInfo = all.Length > 0 ? all[0] : default;
            return all.Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, q);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(new Ray(start, end - start), out hitInfo, Vector3.Distance(start, end), layerMask, q);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Linecast(start, end, out _, layerMask, q);
    }
}
