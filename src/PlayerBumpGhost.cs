/*
 * A player variant that runs its own per-step physics and keeps no start-up or teardown work.
 * FixedUpdate chains the base update helpers, Update refreshes the ammo markers and LateUpdate
 * moves the body along with the physics object it is grounded on. Bounce reflects the velocity off
 * terrain, with a cooldown counted in fixed steps that FixedUpdate counts down.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerBumpGhost : Player
{
	public override void Awake()
	{
		// The wheel collider array is filled in the same order as wheelsGO, so the indices line
		// up.
		wheelColliders = new CircleCollider2D[wheelsGO.Length];
		for (int i = 0; i < wheelsGO.Length; i++)
		{
			wheelColliders[i] = wheelsGO[i].GetComponent<CircleCollider2D>();
		}
		rb = GetComponent<Rigidbody2D>();
		// Seeding the previous pose from the spawn pose stops the first frame from measuring a
		// jump from the origin.
		prevUp = transform.up; prevPos = transform.position;
		terrainContactFilter = new ContactFilter2D();
        terrainContactFilter.SetLayerMask(terrainLayer);

		staticTerrainContactFilter = new ContactFilter2D();
        staticTerrainContactFilter.SetLayerMask(staticTerrainLayer);

		colliders = GetComponentsInChildren<Collider2D>();
		// Every suspension starts fully extended at the maximum height.
		for (int i = 0; i < suspensionHeights.Length; i++)
		{
			suspensionHeights[i] = settings.maxSuspensionHeight;
		}
	}
	
	/// <summary>
	/// This empty override means no base Start work runs for this variant.
	/// </summary>
	public override void Start()
	{
		
	}
	
	protected override void OnDestroy()
	{
		
	}

	public override void FixedUpdate()
	{
		sticky = false;

		// This is the bounce cooldown: Bounce acts only once it is at or below zero, then resets
		// it to bounceBufferMax.
		bounceBuffer--;

		Collider2D[] cols = new Collider2D[5];
        // One overlap is enough to count as touching; the five-slot array only caps how many
        // colliders are gathered.
        touchingTerrain = rb.OverlapCollider(terrainContactFilter, cols) > 0;

		UpdateSuspension();
		UpdateDrag();
		rb.inertia = settings.inertia;
		// This velocity is taken before gravity and angular updates, and Bounce reads it as the
		// incoming velocity.
		lastVelocity = rb.velocity;
		if (UPDATE_CENTER_OF_MASS)
		{
			UpdateCenterOfMass();
		}
		UpdateGravity();
		UpdateAngularVelocity();
		UpdateFrames();
		// Because it is refreshed only while airborne, prevVelocity keeps the last airborne
		// velocity after landing.
		if (!ground.grounded)
		{
			prevVelocity = rb.velocity;
		}
	}

	public override void Update()
	{
		if (ground.grounded)
		{
			lastGrounded = Time.realtimeSinceStartup;
		}

		UpdateDeathColliders();

		if (viewUtil && !viewUtil.ammoDryFiring)
		{
			for (int i = 0; i < viewUtil.ammoMarker.Length; i++)
			{
				// Marker i is lit while ammo exceeds i, so an ammo of 2 lights markers 0 and 1.
				viewUtil.ammoMarker[i].enabled = this.ammo > i;
			}
			for (int i = 0; i < viewUtil.ammoMarker2.Length; i++)
			{
				viewUtil.ammoMarker2[i].enabled = this.ammo > i;
			}
		}

		prevPos = transform.position;
	}

	protected override void LateUpdate()
	{
		if (ground.raycastGroundPhysicsObject != null
		&& ground.raycastGroundPhysicsObject.rb != null)
		{
			// A kinematic platform's movement is measured from how its transform changed since the
			// last frame; a dynamic one uses its velocity at the ground point times deltaTime.
			if (ground.raycastGroundPhysicsObject.rb.bodyType == RigidbodyType2D.Kinematic)
			{
				ground.deltaMovingPos =
				ground.raycastGroundPhysicsObject.transform.position
				- ground.lastMovingPos;
				ground.deltaMovingRot =
				ground.raycastGroundPhysicsObject.transform.eulerAngles.z
				- ground.lastMovingRot;
			}
			else
			{
				ground.deltaMovingPos =
				ground.raycastGroundPhysicsObject.rb.GetRelativePointVelocity(
				ground.raycastGroundPhysicsObject.transform
				.InverseTransformPoint(ground.groundPoint))
				* Time.deltaTime;
				Debug.DrawLine(transform.position, transform.position + ground.deltaMovingPos*10f/Time.deltaTime, Color.green);
				ground.deltaMovingRot =
				ground.raycastGroundPhysicsObject.rb.angularVelocity
				* Time.deltaTime;
			}
			// This wraps the rotation step into -180..180, so a 350-degree jump when eulerAngles
			// rolls over becomes -10.
			if (Mathf.Abs(ground.deltaMovingRot) > 180)
			{
				if (ground.deltaMovingRot > 0)
				{
					ground.deltaMovingRot -= 360;
				}
				else
				{
					ground.deltaMovingRot += 360;
				}
			}
			// The body moves with the platform's step plus its own velocity step, in world space.
			transform.Translate(ground.deltaMovingPos + (Vector3)rb.velocity*Time.deltaTime, Space.World);
			transform.Rotate(0, 0, ground.deltaMovingRot + rb.angularVelocity*Time.deltaTime);

			// The platform's pose is stored for the next frame's kinematic delta.
			ground.lastMovingPos = ground.raycastGroundPhysicsObject.transform.position;
			ground.lastMovingRot = ground.raycastGroundPhysicsObject.transform.eulerAngles.z;
		}
	}

	protected override void Bounce(Collision2D coll)
	{
		float cyote = (ground.grounded)?0:.5f;

		if (lastVelocity.magnitude > settings.bounceVelocityThreshold
		&& bounceBuffer <= 0)
		{
			bounceBuffer = bounceBufferMax;

			// The ray starts one unit below along -up and points toward the first contact point,
			// hitting only the terrain layer.
			Vector2 point = transform.position - transform.up;
			RaycastHit2D collData =
			Physics2D.Raycast(point,
				-((Vector2)transform.position - coll.contacts[0].point).normalized,
				100, terrainLayer.value);
			
			Vector2 relVel = coll.relativeVelocity;
			// Against a moving body, the relative velocity is that body's point velocity minus
			// this one's; against a static collider it is simply -lastVelocity.
			if (coll.rigidbody)
			{
				relVel =
				coll.rigidbody.GetPointVelocity(collData.point) - lastVelocity;
			}
			else
			{
				relVel = -lastVelocity;
			}
			rb.velocity = Vector2.zero; rb.angularVelocity = 0;

			// The velocity is reflected across the hit normal, scaled by the speed and the dampen
			// curve, and clamped to bounceCap: speed 10 with curve 0.5 gives 5, and a cap of 4
			// makes it 4.
			rb.velocity = Vector2.ClampMagnitude
							(-Vector2.Reflect(relVel.normalized, collData.normal)
								* relVel.magnitude
								* (settings.bounceDampenCurve.Evaluate(relVel.magnitude)),
							settings.bounceCap);
		}
	}
}
