// Stand-in for UnityEngine's 2D physics queries (Physics2D) and its plain-geometry helper: answers from the colliders present; nothing is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CapsuleDirection2D { Vertical = 0, Horizontal = 1 }

    public static partial class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector2 gravity = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers = true;

        static readonly HashSet<(int, int)> ignoredPairs = new HashSet<(int, int)>();

        static (int, int) Pair(Collider2D a, Collider2D b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null) return;
            if (ignore) ignoredPairs.Add(Pair(collider1, collider2)); else ignoredPairs.Remove(Pair(collider1, collider2));
        }

        internal static bool PairIgnored(Collider2D a, Collider2D b) => ignoredPairs.Contains(Pair(a, b));

        static Physics2D() { EngineHost.onReset += ResetState; }

        /// <summary>Puts gravity, query flags and ignored pairs back to the engine's defaults (on EngineHost.Reset).</summary>
        static void ResetState()
        {
            gravity = new Vector2(0f, -9.81f);
            queriesHitTriggers = true;
            ignoredPairs.Clear();
        }

        // ---- queries ----
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => First(Cast(Geo2D.Prim.Circle(origin, 0f), origin, direction, distance, layerMask, queriesHitTriggers));

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
            => First(Cast(Geo2D.Prim.Circle(start, 0f), start, end - start, (end - start).magnitude, layerMask, queriesHitTriggers));

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => First(Cast(Geo2D.Prim.Circle(origin, radius), origin, direction, distance, layerMask, queriesHitTriggers));

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Cast(Geo2D.Prim.Circle(origin, radius), origin, direction, distance, layerMask, queriesHitTriggers).ToArray();

        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => First(Cast(Geo2D.Prim.Box(origin, size, angle), origin, direction, distance, layerMask, queriesHitTriggers));

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
            => FirstOverlap(new[] { Geo2D.Prim.Circle(point, 0f) }, layerMask);

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
            => FirstOverlap(new[] { Geo2D.Prim.Circle(point, radius) }, layerMask);

        public static Collider2D OverlapCapsule(Vector2 point, Vector2 size, CapsuleDirection2D direction, float angle, int layerMask = DefaultRaycastLayers)
        {
            // A capsule is a box between two end circles along its direction.
            bool horizontal = direction == CapsuleDirection2D.Horizontal;
            float len = horizontal ? size.x : size.y, wid = horizontal ? size.y : size.x;
            float r = Mathf.Min(len, wid) * 0.5f, half = Mathf.Max(0f, len * 0.5f - r);
            float rad = angle * Mathf.Deg2Rad;
            Vector2 axis = horizontal ? new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)) : new Vector2(-Mathf.Sin(rad), Mathf.Cos(rad));
            var parts = new List<Geo2D.Prim> { Geo2D.Prim.Circle(point + axis * half, r), Geo2D.Prim.Circle(point - axis * half, r) };
            if (half > 0f) parts.Add(Geo2D.Prim.Box(point, horizontal ? new Vector2(half * 2f, wid) : new Vector2(wid, half * 2f), angle));
            return FirstOverlap(parts.ToArray(), layerMask);
        }

        // ---- helpers shared with the colliders ----
        internal static bool InMask(Collider2D c, int layerMask) => (layerMask & (1 << c.gameObject.layer)) != 0;

        /// <summary>Colliders that take part: enabled, on an active object, on a simulated body (if any).</summary>
        internal static List<Collider2D> LiveColliders()
        {
            var list = new List<Collider2D>();
            foreach (var c in Object.FindObjectsOfType<Collider2D>())
            {
                if (c == null || !c.enabled || !c.gameObject.activeInHierarchy) continue;
                var rb = c.attachedRigidbody;
                if (rb != null && !rb.simulated) continue;
                list.Add(c);
            }
            return list;
        }

        static RaycastHit2D First(List<RaycastHit2D> hits) => hits.Count > 0 ? hits[0] : default(RaycastHit2D);

        /// <summary>
        /// Returns the first match in FindObjectsOfType order, whereas Unity returns the
        /// overlapping collider with the lowest Z position when several overlap, so the collider
        /// that comes back may differ.
        /// </summary>
        static Collider2D FirstOverlap(Geo2D.Prim[] query, int layerMask)
        {
            foreach (var c in LiveColliders())
            {
                if (!InMask(c, layerMask) || (c.isTrigger && !queriesHitTriggers)) continue;
                if (Geo2D.Overlap(c.WorldPrims(), query)) return c;
            }
            return null;
        }

        /// <summary>
        /// A caster that already overlaps a collider reports it at distance 0 (through Sweep).
        /// Unity does the same only while its queriesStartInColliders setting is true, which is its
        /// default; this stub has no such setting, so hits that start inside a collider cannot be
        /// turned off.
        /// </summary>
        static List<RaycastHit2D> Cast(Geo2D.Prim caster, Vector2 origin, Vector2 direction, float distance, int layerMask, bool hitTriggers)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 dir = direction.sqrMagnitude > 0f ? direction.normalized : Vector2.zero;
            if (distance < 0f) distance = 0f;
            foreach (var c in LiveColliders())
            {
                if (!InMask(c, layerMask) || (c.isTrigger && !hitTriggers)) continue;
                bool any = false; float best = float.PositiveInfinity; Vector2 bp = default(Vector2), bn = default(Vector2);
                foreach (var target in c.WorldPrims())
                {
                    if (Geo2D.Sweep(caster, dir, distance, target, out float t, out Vector2 p, out Vector2 n) && t < best)
                    { any = true; best = t; bp = p; bn = n; }
                }
                if (!any) continue;
                hits.Add(new RaycastHit2D
                {
                    point = bp, normal = bn, distance = best, centroid = origin + dir * best,
                    fraction = float.IsInfinity(distance) || distance <= 0f ? 0f : best / distance,
                    collider = c,
                });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }
    }

    /// <summary>Plain 2D geometry over circles and polygons (closed outlines, or open chains).</summary>
    internal static class Geo2D
    {
        internal sealed class Prim
        {
            public bool circle; public Vector2 c; public float r; public Vector2[] p; public bool closed = true;
            public static Prim Circle(Vector2 c, float r) => new Prim { circle = true, c = c, r = Mathf.Abs(r) };
            public static Prim Poly(Vector2[] pts, bool closed = true) => new Prim { p = pts, closed = closed };
            public static Prim Box(Vector2 center, Vector2 size, float angleDeg)
            {
                float a = angleDeg * Mathf.Deg2Rad, cs = Mathf.Cos(a), sn = Mathf.Sin(a);
                Vector2 hx = new Vector2(cs, sn) * (size.x * 0.5f), hy = new Vector2(-sn, cs) * (size.y * 0.5f);
                return Poly(new[] { center - hx - hy, center + hx - hy, center + hx + hy, center - hx + hy });
            }
            internal int EdgeCount => p.Length < 2 ? 0 : (closed ? p.Length : p.Length - 1);
            internal void Edge(int i, out Vector2 a, out Vector2 b) { a = p[i]; b = p[(i + 1) % p.Length]; }
        }

        static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        internal static Vector2 ClosestOnSegment(Vector2 a, Vector2 b, Vector2 q)
        {
            Vector2 ab = b - a; float l = ab.sqrMagnitude;
            if (l <= 0f) return a;
            float s = Mathf.Clamp01(Vector2.Dot(q - a, ab) / l);
            return a + ab * s;
        }

        internal static bool Contains(Prim s, Vector2 q)
        {
            if (s.circle) return (q - s.c).sqrMagnitude <= s.r * s.r;
            if (!s.closed || s.p.Length < 3) return false;
            bool inside = false;
            for (int i = 0, j = s.p.Length - 1; i < s.p.Length; j = i++)
            {
                Vector2 a = s.p[i], b = s.p[j];
                if ((a.y > q.y) != (b.y > q.y) && q.x < (b.x - a.x) * (q.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
            }
            return inside;
        }

        /// <summary>Closest point on the outline of a shape (circle rim or polygon edges).</summary>
        internal static Vector2 ClosestOnOutline(Prim s, Vector2 q)
        {
            if (s.circle)
            {
                Vector2 d = q - s.c;
                return d.sqrMagnitude > 0f ? s.c + d.normalized * s.r : s.c + Vector2.right * s.r;
            }
            if (s.p.Length == 1) return s.p[0];
            Vector2 best = s.p[0]; float bd = float.PositiveInfinity;
            for (int i = 0; i < s.EdgeCount; i++)
            {
                s.Edge(i, out Vector2 a, out Vector2 b);
                Vector2 c = ClosestOnSegment(a, b, q); float d = (c - q).sqrMagnitude;
                if (d < bd) { bd = d; best = c; }
            }
            return best;
        }

        /// <summary>Closest point of the shape (its inside counts) to q.</summary>
        internal static Vector2 ClosestPoint(Prim s, Vector2 q) => Contains(s, q) ? q : ClosestOnOutline(s, q);

        static bool SegmentsCross(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            Vector2 r = b - a, s = d - c; float den = Cross(r, s);
            if (Mathf.Abs(den) < 1e-12f)
            {
                // parallel: touching only if collinear and overlapping
                if (Mathf.Abs(Cross(c - a, r)) > 1e-9f) return false;
                return (ClosestOnSegment(a, b, c) - c).sqrMagnitude < 1e-12f || (ClosestOnSegment(a, b, d) - d).sqrMagnitude < 1e-12f
                    || (ClosestOnSegment(c, d, a) - a).sqrMagnitude < 1e-12f;
            }
            float t = Cross(c - a, s) / den, u = Cross(c - a, r) / den;
            return t >= 0f && t <= 1f && u >= 0f && u <= 1f;
        }

        internal static bool Overlap(Prim x, Prim y)
        {
            if (x.circle && y.circle) return (x.c - y.c).sqrMagnitude <= (x.r + y.r) * (x.r + y.r);
            if (y.circle) { var t = x; x = y; y = t; }
            if (x.circle)
            {
                if (Contains(y, x.c)) return true;
                if (y.p.Length == 1) return (y.p[0] - x.c).sqrMagnitude <= x.r * x.r;
                return (ClosestOnOutline(y, x.c) - x.c).sqrMagnitude <= x.r * x.r;
            }
            for (int i = 0; i < x.EdgeCount; i++)
            {
                x.Edge(i, out Vector2 a, out Vector2 b);
                for (int j = 0; j < y.EdgeCount; j++) { y.Edge(j, out Vector2 c, out Vector2 d); if (SegmentsCross(a, b, c, d)) return true; }
            }
            return (x.p.Length > 0 && Contains(y, x.p[0])) || (y.p.Length > 0 && Contains(x, y.p[0]));
        }

        internal static bool Overlap(Prim[] a, Prim[] b)
        {
            foreach (var x in a) foreach (var y in b) if (Overlap(x, y)) return true;
            return false;
        }

        // ---- rays ----
        static bool RayCircle(Vector2 o, Vector2 d, Vector2 c, float r, out float t)
        {
            t = 0f; Vector2 m = o - c;
            float b = Vector2.Dot(m, d), cc = m.sqrMagnitude - r * r;
            if (cc > 0f && b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = Mathf.Max(0f, -b - Mathf.Sqrt(disc));
            return true;
        }

        static bool RaySegment(Vector2 o, Vector2 d, Vector2 a, Vector2 b, out float t)
        {
            t = 0f; Vector2 e = b - a; float den = Cross(d, e);
            if (Mathf.Abs(den) < 1e-12f) return false;
            t = Cross(a - o, e) / den; float u = Cross(a - o, d) / den;
            return t >= 0f && u >= 0f && u <= 1f;
        }

        /// <summary>Ray against a segment thickened by r (a capsule); t is the first touch.</summary>
        static bool RayCapsule(Vector2 o, Vector2 d, Vector2 a, Vector2 b, float r, out float t)
        {
            t = float.PositiveInfinity; bool hit = false;
            if (RayCircle(o, d, a, r, out float ta)) { t = ta; hit = true; }
            if (RayCircle(o, d, b, r, out float tb) && tb < t) { t = tb; hit = true; }
            Vector2 e = b - a;
            if (e.sqrMagnitude > 0f && r > 0f)
            {
                Vector2 n = new Vector2(-e.y, e.x).normalized * r;
                if (RaySegment(o, d, a + n, b + n, out float t1) && t1 < t) { t = t1; hit = true; }
                if (RaySegment(o, d, a - n, b - n, out float t2) && t2 < t) { t = t2; hit = true; }
            }
            else if (RaySegment(o, d, a, b, out float t0) && t0 < t) { t = t0; hit = true; }
            return hit;
        }

        static Prim Moved(Prim s, Vector2 by)
        {
            if (s.circle) return Prim.Circle(s.c + by, s.r);
            var q = new Vector2[s.p.Length];
            for (int i = 0; i < q.Length; i++) q[i] = s.p[i] + by;
            return new Prim { p = q, closed = s.closed };
        }

        static Vector2 Center(Prim s)
        {
            if (s.circle) return s.c;
            Vector2 sum = Vector2.zero; foreach (var v in s.p) sum += v;
            return s.p.Length > 0 ? sum / s.p.Length : Vector2.zero;
        }

        /// <summary>
        /// Moves caster along unit dir up to maxDist; the first touch with target gives t, the contact point on
        /// the target and the surface normal (pointing back at the caster). A caster that starts overlapping hits at 0.
        /// </summary>
        internal static bool Sweep(Prim caster, Vector2 dir, float maxDist, Prim target, out float t, out Vector2 point, out Vector2 normal)
        {
            t = 0f; point = default(Vector2); normal = default(Vector2);
            if (Overlap(caster, target))
            {
                Vector2 from = Center(caster);
                point = caster.circle && caster.r <= 0f ? from : ClosestPoint(target, from);
                Vector2 n = from - ClosestOnOutline(target, from);
                normal = caster.circle && caster.r <= 0f || n.sqrMagnitude == 0f || Contains(target, from) ? -dir : n.normalized;
                return true;
            }
            if (dir == Vector2.zero || maxDist <= 0f) return false;
            float best = float.PositiveInfinity;
            if (caster.circle)
            {
                if (target.circle)
                {
                    if (!RayCircle(caster.c, dir, target.c, target.r + caster.r, out best)) return false;
                }
                else
                {
                    for (int i = 0; i < target.EdgeCount; i++)
                    {
                        target.Edge(i, out Vector2 a, out Vector2 b);
                        if (RayCapsule(caster.c, dir, a, b, caster.r, out float ti) && ti < best) best = ti;
                    }
                    if (target.p.Length == 1 && RayCircle(caster.c, dir, target.p[0], caster.r, out float tp)) best = Mathf.Min(best, tp);
                }
            }
            else if (target.circle)
            {
                // the circle's centre runs backwards against the caster's outline thickened by the radius
                for (int i = 0; i < caster.EdgeCount; i++)
                {
                    caster.Edge(i, out Vector2 a, out Vector2 b);
                    if (RayCapsule(target.c, -dir, a, b, target.r, out float ti) && ti < best) best = ti;
                }
            }
            else
            {
                foreach (var v in caster.p)
                    for (int i = 0; i < target.EdgeCount; i++)
                    { target.Edge(i, out Vector2 a, out Vector2 b); if (RaySegment(v, dir, a, b, out float ti) && ti < best) best = ti; }
                foreach (var v in target.p)
                    for (int i = 0; i < caster.EdgeCount; i++)
                    { caster.Edge(i, out Vector2 a, out Vector2 b); if (RaySegment(v, -dir, a, b, out float ti) && ti < best) best = ti; }
            }
            if (float.IsInfinity(best) || best > maxDist) return false;
            t = best;
            var moved = Moved(caster, dir * t);
            if (moved.circle)
            {
                point = moved.r > 0f ? ClosestOnOutline(target, moved.c) : moved.c;
                Vector2 n = moved.c - ClosestOnOutline(target, moved.c);
                normal = n.sqrMagnitude > 1e-12f ? n.normalized : EdgeNormalAgainst(target, moved.c, dir);
            }
            else
            {
                // contact: the target point nearest the moved caster's outline
                float bd = float.PositiveInfinity;
                if (target.circle) point = ClosestOnOutline(target, ClosestOnOutline(moved, target.c));
                else foreach (var v in target.p) { Vector2 c = ClosestOnOutline(moved, v); float d = (c - v).sqrMagnitude; if (d < bd) { bd = d; point = v; } }
                if (!target.circle)
                    foreach (var v in moved.p) { Vector2 c = ClosestOnOutline(target, v); float d = (c - v).sqrMagnitude; if (d < bd) { bd = d; point = c; } }
                normal = target.circle ? (ClosestOnOutline(moved, target.c) - target.c).normalized : EdgeNormalAgainst(target, point, dir);
            }
            return true;
        }

        /// <summary>Normal of the target's outline nearest q, turned to face against dir.</summary>
        static Vector2 EdgeNormalAgainst(Prim s, Vector2 q, Vector2 dir)
        {
            if (s.circle) return (q - s.c).sqrMagnitude > 0f ? (q - s.c).normalized : -dir;
            Vector2 n = -dir; float bd = float.PositiveInfinity;
            for (int i = 0; i < s.EdgeCount; i++)
            {
                s.Edge(i, out Vector2 a, out Vector2 b);
                float d = (ClosestOnSegment(a, b, q) - q).sqrMagnitude;
                if (d < bd && (b - a).sqrMagnitude > 0f) { bd = d; Vector2 e = (b - a).normalized; n = new Vector2(-e.y, e.x); }
            }
            return Vector2.Dot(n, dir) > 0f ? -n : n;
        }

        /// <summary>The box around the shapes; a polygon's reaches its skin (the engine's polygon radius, 0.01) beyond its points.</summary>
        internal static void Extents(Prim[] prims, out Vector2 min, out Vector2 max)
        {
            const float skin = 0.01f;
            min = new Vector2(float.PositiveInfinity, float.PositiveInfinity); max = -min;
            foreach (var s in prims)
            {
                if (s.circle) { min = Vector2.Min(min, s.c - Vector2.one * s.r); max = Vector2.Max(max, s.c + Vector2.one * s.r); }
                else foreach (var v in s.p) { min = Vector2.Min(min, v - Vector2.one * skin); max = Vector2.Max(max, v + Vector2.one * skin); }
            }
        }
    }
}
