// Stand-in for UnityEngine's 2D colliders and the values queries and collisions hand back (RaycastHit2D, Collision2D, ContactPoint2D, ContactFilter2D): shapes from transform and offset, touching by plain geometry.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class PhysicsMaterial2D : Object { }

    public abstract partial class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public PhysicsMaterial2D sharedMaterial;

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        /// <summary>The collider's outline in world space, from its transform (position, rotation, scale) and offset.</summary>
        internal abstract Geo2D.Prim[] WorldPrims();

        internal Vector2 World(Vector2 local) => transform.TransformPoint(new Vector3(local.x + offset.x, local.y + offset.y, 0f));

        public Bounds bounds
        {
            get
            {
                Geo2D.Extents(WorldPrims(), out Vector2 min, out Vector2 max);
                float z = transform.position.z;
                return new Bounds(new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, z), new Vector3(max.x - min.x, max.y - min.y, 0f));
            }
        }

        bool Live => this != null && enabled && gameObject.activeInHierarchy && (attachedRigidbody == null || attachedRigidbody.simulated);

        /// <summary>Two colliders touch when their shapes overlap, a body is involved, they are not on the same body and not ignored.</summary>
        internal static bool Touching(Collider2D a, Collider2D b)
        {
            if (a == null || b == null || a == b || !a.Live || !b.Live) return false;
            Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
            if (ra == null && rb == null) return false;
            if (ra != null && ra == rb) return false;
            if (Physics2D.PairIgnored(a, b)) return false;
            return Geo2D.Overlap(a.WorldPrims(), b.WorldPrims());
        }

        /// <summary>
        /// This is worked out from the shapes at the moment of the call, whereas Unity answers
        /// IsTouching from the contacts of the last physics step, so a collider moved since that
        /// step can read differently here.
        /// </summary>
        public bool IsTouching(Collider2D collider) => Touching(this, collider);

        public bool IsTouchingLayers(int layerMask = Physics2D.AllLayers)
        {
            foreach (var c in Physics2D.LiveColliders())
                if (Physics2D.InMask(c, layerMask) && Touching(this, c)) return true;
            return false;
        }

        /// <summary>Fills results with the colliders touching this one that pass the filter; returns how many.</summary>
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            var found = new List<Collider2D>();
            Collect(new[] { this }, contactFilter, found);
            return Fill(found, results);
        }

        internal static void Collect(Collider2D[] own, ContactFilter2D filter, List<Collider2D> found)
        {
            foreach (var c in Physics2D.LiveColliders())
            {
                if (found.Contains(c) || System.Array.IndexOf(own, c) >= 0) continue;
                if (!filter.useTriggers && c.isTrigger) continue;
                if (filter.useLayerMask && !Physics2D.InMask(c, filter.layerMask)) continue;
                foreach (var o in own) if (Touching(o, c)) { found.Add(c); break; }
            }
        }

        internal static int Fill(List<Collider2D> found, Collider2D[] results)
        {
            int n = System.Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        /// <summary>One contact for each solid collider touching this (solid) one: the nearest point of the other shape.</summary>
        public int GetContacts(ContactPoint2D[] contacts)
        {
            // The stub builds contacts from geometry at the time of the call, one for each
            // touching solid collider (the point of the other shape nearest this bounds centre).
            // Unity returns the contacts of the last physics step and can give two points for one
            // pair.
            if (isTrigger) return 0;
            int n = 0;
            Vector2 centre = bounds.center;
            foreach (var c in Physics2D.LiveColliders())
            {
                if (n >= contacts.Length) break;
                if (c.isTrigger || !Touching(this, c)) continue;
                Vector2 best = centre; float bd = float.PositiveInfinity;
                foreach (var s in c.WorldPrims())
                {
                    Vector2 p = Geo2D.ClosestPoint(s, centre); float d = (p - centre).sqrMagnitude;
                    if (d < bd) { bd = d; best = p; }
                }
                Vector2 nrm = centre - best;
                contacts[n++] = new ContactPoint2D { point = best, normal = nrm.sqrMagnitude > 0f ? nrm.normalized : Vector2.up };
            }
            return n;
        }
    }

    public partial class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Geo2D.Prim[] WorldPrims()
        {
            Vector3 s = transform.lossyScale;
            return new[] { Geo2D.Prim.Circle(World(Vector2.zero), radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y))) };
        }
    }

    public partial class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Geo2D.Prim[] WorldPrims()
        {
            float x = size.x * 0.5f, y = size.y * 0.5f;
            return new[] { Geo2D.Prim.Poly(new[] { World(new Vector2(-x, -y)), World(new Vector2(x, -y)), World(new Vector2(x, y)), World(new Vector2(-x, y)) }) };
        }
    }

    public partial class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
        // the paths after the first; points is path 0
        Vector2[][] morePaths = new Vector2[0][];

        public int pathCount
        {
            get { return points.Length == 0 && morePaths.Length == 0 ? 0 : morePaths.Length + 1; }
            set { System.Array.Resize(ref morePaths, System.Math.Max(value - 1, 0)); if (value == 0) points = new Vector2[0]; }
        }

        public void SetPath(int index, Vector2[] path)
        {
            if (index == 0) points = path; else morePaths[index - 1] = path;
        }

        internal override Geo2D.Prim[] WorldPrims()
        {
            var prims = new List<Geo2D.Prim>();
            foreach (Vector2[] path in new[] { points }.Concat(morePaths))
            {
                // a path whose points were all cut away has no shape: nothing hits it
                if (path == null || path.Length == 0) continue;
                var w = new Vector2[path.Length];
                for (int i = 0; i < w.Length; i++) w[i] = World(path[i]);
                prims.Add(Geo2D.Prim.Poly(w));
            }
            return prims.ToArray();
        }
    }

    public partial struct RaycastHit2D
    {
        public Vector2 point, normal, centroid;
        public float distance, fraction;
        public Collider2D collider;
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public partial struct ContactPoint2D
    {
        public Vector2 point, normal;
    }

    public partial struct ContactFilter2D
    {
        public bool useTriggers, useLayerMask;
        public LayerMask layerMask;
        public void SetLayerMask(LayerMask mask) { layerMask = mask; useLayerMask = true; }
    }

    /// <summary>What a collision handler receives. The engine fills it; here the host (a test) does.</summary>
    public partial class Collision2D
    {
        public Collider2D collider;
        public ContactPoint2D[] contacts = new ContactPoint2D[0];
        public Vector2 relativeVelocity;
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider != null ? collider.gameObject : null;
        public Transform transform => gameObject != null ? gameObject.transform : null;
    }
}
