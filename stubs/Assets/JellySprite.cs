// Stand-in for the Jelly Sprites asset (JellySprite, UnityJellySprite, JellySpriteReferencePoint), with the game's own additions (AddForce with a velocity factor, bump timers): reference-point bodies that hold values; nothing simulates the springs.
using System.Collections.Generic;
using UnityEngine;

public abstract partial class JellySprite : MonoBehaviour
{
    public partial class ReferencePoint
    {
        public GameObject GameObject;
        public Rigidbody2D Body2D;
        public ReferencePoint(GameObject go) { GameObject = go; Body2D = go.GetComponent<Rigidbody2D>(); }
    }

    // Timers the game counts down (seconds until the next bump, landing or ground-bump effect is allowed).
    public float balloonBumped, balloonLanded, balloonBumpGround;

    List<ReferencePoint> referencePoints;
    ReferencePoint centralPoint;

    public List<ReferencePoint> ReferencePoints { get { Build(); return referencePoints; } }
    public ReferencePoint CentralPoint { get { Build(); return centralPoint; } }

    // Each reference point's body has its velocity scaled by velocityFactor, then takes the force.
    public void AddForce(Vector2 force, ForceMode2D mode, float velocityFactor)
    {
        foreach (var p in ReferencePoints)
        {
            if (p.Body2D == null) continue;
            if (velocityFactor != 1) p.Body2D.velocity *= velocityFactor;
            p.Body2D.AddForce(force, mode);
        }
    }

    protected virtual void Update()
    {
        float dt = Time.deltaTime;
        balloonBumped = Mathf.Max(0, balloonBumped - dt);
        balloonLanded = Mathf.Max(0, balloonLanded - dt);
        balloonBumpGround = Mathf.Max(0, balloonBumpGround - dt);
    }

    // The points are the child JellySpriteReferencePoints the scene holds (the central one is the nearest to this
    // object); with none, a central point and a ring of 8 at radius 1 are made, each with its own body.
    void Build()
    {
        if (referencePoints != null) return;
        referencePoints = new List<ReferencePoint>();
        var found = GetComponentsInChildren<JellySpriteReferencePoint>(true);
        if (found.Length == 0)
        {
            var list = new List<JellySpriteReferencePoint>();
            for (int i = -1; i < 8; i++)
            {
                var go = new GameObject(i < 0 ? "Central Ref Point" : "Ref Point " + i);
                go.transform.SetParent(transform);
                float a = i * Mathf.PI / 4;
                go.transform.localPosition = i < 0 ? Vector3.zero : new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0);
                go.AddComponent<Rigidbody2D>();
                go.AddComponent<CircleCollider2D>();
                list.Add(go.AddComponent<JellySpriteReferencePoint>());
            }
            found = list.ToArray();
        }
        float best = float.MaxValue;
        foreach (var r in found)
        {
            r.JellySprite = this;
            var p = new ReferencePoint(r.gameObject);
            referencePoints.Add(p);
            float d = (r.transform.position - transform.position).sqrMagnitude;
            if (d < best) { best = d; centralPoint = p; }
        }
    }
}

public partial class UnityJellySprite : JellySprite { }

public partial class JellySpriteReferencePoint : MonoBehaviour
{
    // The jelly sprite this point belongs to; found among the parents when not set.
    JellySprite owner;
    public JellySprite JellySprite
    {
        get { if (owner == null) owner = GetComponentInParent<JellySprite>(); return owner; }
        set { owner = value; }
    }
}
