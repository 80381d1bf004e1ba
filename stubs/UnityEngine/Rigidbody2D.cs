// Stand-in for UnityEngine's Rigidbody2D and 2D joints: hold their values; forces change velocity; nothing moves by itself.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    [System.Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezePosition = 3, FreezeRotation = 4, FreezeAll = 7 }

    public partial class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float mass = 1f;
        public float gravityScale = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public RigidbodyType2D bodyType;
        public bool simulated = true;
        public RigidbodyConstraints2D constraints;
        public Vector2 centerOfMass;
        bool inertiaSet; float inertiaValue;

        public bool isKinematic
        {
            get => bodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public float rotation
        {
            get => transform.eulerAngles.z;
            set { Vector3 e = transform.eulerAngles; transform.eulerAngles = new Vector3(e.x, e.y, value); }
        }

        public Vector2 worldCenterOfMass => transform.TransformPoint(centerOfMass);

        /// <summary>Rotational inertia about the centre of mass; unless set, worked out from the attached circles and boxes.</summary>
        public float inertia
        {
            get
            {
                if (inertiaSet) return inertiaValue;
                float sum = 0f;
                var cols = GetComponentsInChildren<Collider2D>();
                foreach (var c in cols)
                {
                    Vector3 s = c.transform.lossyScale;
                    if (c is CircleCollider2D cc) { float r = cc.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); sum += 0.5f * r * r; }
                    else if (c is BoxCollider2D bc) { float w = bc.size.x * s.x, h = bc.size.y * s.y; sum += (w * w + h * h) / 12f; }
                    else { Vector3 e = c.bounds.size; sum += (e.x * e.x + e.y * e.y) / 12f; }
                }
                return mass * (cols.Length > 0 ? sum / cols.Length : 1f);
            }
            set { inertiaSet = true; inertiaValue = value; }
        }

        bool Moves => simulated && bodyType == RigidbodyType2D.Dynamic;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (!Moves || mass <= 0f) return;
            // The velocity changes at once here, scaled by fixedDeltaTime in Force mode. In Unity
            // a force is only stored and acts on velocity at the next physics step, so reading
            // velocity straight after AddForce there shows the old value.
            Vector2 dv = force / mass * (mode == ForceMode2D.Force ? Time.fixedDeltaTime : 1f);
            if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) dv.x = 0f;
            if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) dv.y = 0f;
            velocity += dv;
        }

        /// <summary>Torque in N·m changes angularVelocity (degrees per second) by torque/inertia.</summary>
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            float i = inertia;
            if (!Moves || i <= 0f || (constraints & RigidbodyConstraints2D.FreezeRotation) != 0) return;
            angularVelocity += torque / i * Mathf.Rad2Deg * (mode == ForceMode2D.Force ? Time.fixedDeltaTime : 1f);
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            AddForce(force, mode);
            Vector2 r = position - worldCenterOfMass;
            AddTorque(r.x * force.y - r.y * force.x, mode);
        }

        /// <summary>Velocity of a world point carried by the body (linear plus spin about the centre of mass).</summary>
        public Vector2 GetPointVelocity(Vector2 point)
        {
            Vector2 r = point - worldCenterOfMass;
            float w = angularVelocity * Mathf.Deg2Rad;
            return velocity + new Vector2(-w * r.y, w * r.x);
        }

        public Vector2 GetRelativePointVelocity(Vector2 relativePoint) => GetPointVelocity(transform.TransformPoint(relativePoint));

        /// <summary>
        /// The body jumps to the position at once here. Unity's MovePosition instead moves the body
        /// during the next physics step.
        /// </summary>
        public void MovePosition(Vector2 position) => this.position = position;

        /// <summary>Fills results with colliders touching any of this body's colliders that pass the filter; returns how many.</summary>
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            var own = new List<Collider2D>();
            foreach (var c in GetComponentsInChildren<Collider2D>()) if (c.attachedRigidbody == this) own.Add(c);
            var found = new List<Collider2D>();
            Collider2D.Collect(own.ToArray(), contactFilter, found);
            return Collider2D.Fill(found, results);
        }
    }

    public abstract partial class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
    }

    public abstract partial class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor;
        public bool autoConfigureConnectedAnchor = true;
        Vector2 connected;

        /// <summary>While auto-configured, the connected anchor is this joint's anchor seen from the connected body (or the world).</summary>
        public Vector2 connectedAnchor
        {
            get
            {
                if (!autoConfigureConnectedAnchor) return connected;
                Vector3 w = transform.TransformPoint(anchor);
                return connectedBody != null ? (Vector2)connectedBody.transform.InverseTransformPoint(w) : (Vector2)w;
            }
            set => connected = value;
        }

        internal Vector2 ConnectedWorld => connectedBody != null ? (Vector2)connectedBody.transform.TransformPoint(connectedAnchor) : connectedAnchor;
    }

    public partial class HingeJoint2D : AnchoredJoint2D { }

    public partial class WheelJoint2D : AnchoredJoint2D { }

    public partial class SpringJoint2D : AnchoredJoint2D
    {
        public bool autoConfigureDistance = true;
        public float dampingRatio, frequency = 1f;
        float dist = 1f;

        /// <summary>While auto-configured, the distance is the current gap between the two anchors.</summary>
        public float distance
        {
            get => autoConfigureDistance ? Vector2.Distance(transform.TransformPoint(anchor), ConnectedWorld) : dist;
            set => dist = value;
        }
    }
}
