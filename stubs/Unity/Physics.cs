// Stand-in for UnityEngine (Unity engine): colliders and the physics queries over them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only Ignore is declared here, so it is this enum's zero value; Unity's enum also has
    /// UseGlobal (its zero value) and Collide.
    /// </summary>
    public enum QueryTriggerInteraction { Ignore }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public float distance { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    /// A collider keeps the pose its transform had at the last Physics.SyncTransforms
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        [NonSerialized] internal bool synced;
        [NonSerialized] internal Vector3 pos, scale;
        [NonSerialized] internal Quaternion rot;

        internal void Sync()
        {
            pos = transform.position;
            rot = transform.rotation;
            scale = transform.lossyScale;
            synced = true;
        }
        internal void Pose(out Vector3 p, out Quaternion r, out Vector3 s)
        {
            if (!synced) Sync();
            p = pos; r = rot; s = scale;
        }

        /// World axis-aligned box of the synced shape; empty when disabled or inactive, as Unity's
        public Bounds bounds
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy) return default;
                return Physics.AabbOf(this);
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        /// Centre, rotation and half extents in the world
        internal void World(out Vector3 c, out Quaternion r, out Vector3 half)
        {
            Pose(out var p, out r, out var s);
            c = p + r * Vector3.Scale(s, center);
            var h = Vector3.Scale(s, size) * 0.5f;
            half = new Vector3(Math.Abs(h.x), Math.Abs(h.y), Math.Abs(h.z));
        }
    }

    /// Capsule along its local Y axis
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        /// The world segment between the cap centres, and the world radius
        internal void World(out Vector3 a, out Vector3 b, out float r)
        {
            Pose(out var p, out var rot, out var s);
            var c = p + rot * Vector3.Scale(s, center);
            r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
            // The capsule axis is always local Y in this stub; Unity's CapsuleCollider also has a
            // direction property that can put the axis on X or Z, with Y as the default.
            float half = Math.Max(0f, height * Math.Abs(s.y) * 0.5f - r);
            var axis = rot * Vector3.up * half;
            a = c - axis;
            b = c + axis;
        }
    }

    public static class Physics
    {
        /// Moves every collider's shape to where its transform stands now
        public static void SyncTransforms()
        {
            foreach (var c in All()) c.Sync();
        }

        private static IEnumerable<Collider> All()
        {
            foreach (var go in HostLoop.Objects.ToArray())
                foreach (var c in go.Components)
                    if (c is Collider col) yield return col;
        }

        private static IEnumerable<Collider> Candidates(int mask, QueryTriggerInteraction qti)
        {
            foreach (var c in All())
                if (c.enabled && c.gameObject.activeInHierarchy && (mask & (1 << c.gameObject.layer)) != 0
                    && !(c.isTrigger && qti == QueryTriggerInteraction.Ignore))
                    yield return c;
        }

        /// Every collider the ray enters within maxDistance, in no set order; a collider holding
        /// the origin is not hit
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var dir = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (var c in Candidates(layerMask, queryTriggerInteraction))
            {
                float t;
                Vector3 n;
                bool hit;
                if (c is BoxCollider box)
                {
                    box.World(out var bc, out var br, out var half);
                    var inv = Quaternion.Inverse(br);
                    hit = RayBox(inv * (origin - bc), inv * dir, half, out t, out var ln);
                    n = br * ln;
                }
                else if (c is CapsuleCollider cap)
                {
                    cap.World(out var a, out var b, out var r);
                    hit = RayCapsule(origin, dir, a, b, r, out t);
                    var p = origin + dir * t;
                    n = (p - ClosestOnSegment(a, b, p)).normalized;
                }
                else continue;
                if (hit && t <= maxDistance) hits.Add(new RaycastHit { collider = c, distance = t, point = origin + dir * t, normal = n });
            }
            return hits.ToArray();
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var found = new List<Collider>();
            foreach (var c in Candidates(layerMask, queryTriggerInteraction))
            {
                if (c is BoxCollider box)
                {
                    box.World(out var bc, out var br, out var half);
                    if (BoxBox(center, orientation, halfExtents, bc, br, half)) found.Add(c);
                }
                else if (c is CapsuleCollider cap)
                {
                    cap.World(out var a, out var b, out var r);
                    var inv = Quaternion.Inverse(orientation);
                    if (SegmentBoxDistance(inv * (a - center), inv * (b - center), halfExtents) <= r) found.Add(c);
                }
            }
            return found.ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var found = new List<Collider>();
            foreach (var c in Candidates(layerMask, queryTriggerInteraction))
            {
                if (c is BoxCollider box)
                {
                    box.World(out var bc, out var br, out var half);
                    var local = Quaternion.Inverse(br) * (position - bc);
                    if ((local - ClampToBox(local, half)).magnitude <= radius) found.Add(c);
                }
                else if (c is CapsuleCollider cap)
                {
                    cap.World(out var a, out var b, out var r);
                    if ((position - ClosestOnSegment(a, b, position)).magnitude <= radius + r) found.Add(c);
                }
            }
            return found.ToArray();
        }

        internal static Bounds AabbOf(Collider c)
        {
            if (c is BoxCollider box)
            {
                box.World(out var bc, out var r, out var h);
                Vector3 ax = r * Vector3.right, ay = r * Vector3.up, az = r * Vector3.forward;
                var e = new Vector3(
                    Math.Abs(ax.x) * h.x + Math.Abs(ay.x) * h.y + Math.Abs(az.x) * h.z,
                    Math.Abs(ax.y) * h.x + Math.Abs(ay.y) * h.y + Math.Abs(az.y) * h.z,
                    Math.Abs(ax.z) * h.x + Math.Abs(ay.z) * h.y + Math.Abs(az.z) * h.z);
                return new Bounds(bc, e * 2f);
            }
            if (c is CapsuleCollider cap)
            {
                cap.World(out var a, out var b, out var r);
                var rv = new Vector3(r, r, r);
                var bounds = new Bounds(a, rv * 2f);
                bounds.Encapsulate(new Bounds(b, rv * 2f));
                return bounds;
            }
            return new Bounds(c.transform.position, Vector3.zero);
        }

        /// Slab test in the box's own frame; fails when the origin is inside
        private static bool RayBox(Vector3 o, Vector3 d, Vector3 half, out float t, out Vector3 normal)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = 0;
            for (int i = 0; i < 3; i++)
            {
                float oi = Get(o, i), di = Get(d, i), hi = Get(half, i);
                if (Math.Abs(di) < 1e-12f)
                {
                    if (oi < -hi || oi > hi) { t = 0f; normal = default; return false; }
                    continue;
                }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; axis = i; }
                if (t2 < tmax) tmax = t2;
            }
            t = tmin;
            normal = Vector3.zero;
            if (tmin > tmax || tmin < 0f) return false;
            float sign = Get(d, axis) > 0f ? -1f : 1f;
            normal = axis == 0 ? new Vector3(sign, 0f, 0f) : axis == 1 ? new Vector3(0f, sign, 0f) : new Vector3(0f, 0f, sign);
            return true;
        }

        /// Nearest entry into the capsule (segment a-b, radius r); fails when the origin is inside
        private static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t)
        {
            t = float.PositiveInfinity;
            if ((o - ClosestOnSegment(a, b, o)).sqrMagnitude <= r * r) return false;
            Sphere(o, d, a, r, ref t);
            Sphere(o, d, b, r, ref t);
            var axis = b - a;
            float len = axis.magnitude;
            if (len > 1e-6f)
            {
                var u = axis / len;
                // Ray against the infinite cylinder, kept only between the caps
                Vector3 dp = d - u * Vector3.Dot(d, u), op = (o - a) - u * Vector3.Dot(o - a, u);
                float qa = Vector3.Dot(dp, dp), qb = 2f * Vector3.Dot(dp, op), qc = Vector3.Dot(op, op) - r * r;
                float disc = qb * qb - 4f * qa * qc;
                if (qa > 1e-12f && disc >= 0f)
                {
                    float tc = (-qb - (float)Math.Sqrt(disc)) / (2f * qa);
                    float along = Vector3.Dot(o + d * tc - a, u);
                    if (tc >= 0f && along >= 0f && along <= len && tc < t) t = tc;
                }
            }
            return !float.IsPositiveInfinity(t);
        }

        private static void Sphere(Vector3 o, Vector3 d, Vector3 c, float r, ref float t)
        {
            var m = o - c;
            float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - r * r, disc = b * b - cc;
            if (disc < 0f) return;
            float ts = -b - (float)Math.Sqrt(disc);
            if (ts >= 0f && ts < t) t = ts;
        }

        /// Separating-axis test of two oriented boxes
        private static bool BoxBox(Vector3 ca, Quaternion ra, Vector3 ha, Vector3 cb, Quaternion rb, Vector3 hb)
        {
            var A = new[] { ra * Vector3.right, ra * Vector3.up, ra * Vector3.forward };
            var B = new[] { rb * Vector3.right, rb * Vector3.up, rb * Vector3.forward };
            var axes = new List<Vector3>(15);
            axes.AddRange(A);
            axes.AddRange(B);
            foreach (var x in A)
                foreach (var y in B)
                {
                    var c = Vector3.Cross(x, y);
                    if (c.sqrMagnitude > 1e-10f) axes.Add(c.normalized);
                }
            var d = cb - ca;
            foreach (var n in axes)
            {
                float pa = ha.x * Math.Abs(Vector3.Dot(A[0], n)) + ha.y * Math.Abs(Vector3.Dot(A[1], n)) + ha.z * Math.Abs(Vector3.Dot(A[2], n));
                float pb = hb.x * Math.Abs(Vector3.Dot(B[0], n)) + hb.y * Math.Abs(Vector3.Dot(B[1], n)) + hb.z * Math.Abs(Vector3.Dot(B[2], n));
                if (Math.Abs(Vector3.Dot(d, n)) > pa + pb) return false;
            }
            return true;
        }

        /// Distance from a segment to a box at the origin (the distance along the segment is
        /// convex, so a ternary search finds its minimum)
        private static float SegmentBoxDistance(Vector3 a, Vector3 b, Vector3 half)
        {
            float Dist(float s) { var p = a + (b - a) * s; return (p - ClampToBox(p, half)).magnitude; }
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 60; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (Dist(m1) <= Dist(m2)) hi = m2; else lo = m1;
            }
            return Dist((lo + hi) * 0.5f);
        }

        private static Vector3 ClampToBox(Vector3 p, Vector3 half) => new Vector3(
            Mathf.Clamp(p.x, -half.x, half.x), Mathf.Clamp(p.y, -half.y, half.y), Mathf.Clamp(p.z, -half.z, half.z));

        private static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            var ab = b - a;
            float sq = ab.sqrMagnitude;
            return sq < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / sq);
        }

        private static float Get(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
    }
}
