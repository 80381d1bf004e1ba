/*
 * Tracks whether a player is on the ground and what is under them each physics step. FixedUpdate
 * switches the trigger on only while the player has data, then UpdateGrounded checks the trigger
 * against mask, picks terrainTag from up to five overlapping colliders, and calls CalculateDot.
 * CalculateDot raycasts down to get the ground normal and point and the PhysicsObject underneath,
 * which then gets landing, conveyor and gravity calls. Trigger callbacks keep water, windmill time
 * and landing state up to date, with separate water flags for local and remote players.
 * windmillGravMultiplier turns a tracked windmill's spin into a gravity multiplier.
 */
using UnityEngine;
using System.Collections;

public class GroundDetector : MonoBehaviour
{
	public static string playerDetectTag = "Player";
	public static string groundDetectTag = "Terrain";
	public static string waterDetectTag = "Water";

	public Player player;
	public bool grounded;
	public bool touchingWater;
	public bool floating;
	public bool touchingPhysicsObject;

	/// <summary>
	/// Set instead of touchingWater when this player belongs to another client.
	/// </summary>
	public bool touchingWater_online;

	/// <summary>
	/// Forces glorpingOnWindmill on for windmillGlorpTime seconds after CheckWindmillAnchor latches
	/// a windmill.
	/// </summary>
	bool windmillGlorp;

	public LayerMask mask;
	public LayerMask watermask;
	public LayerMask kinematicMask;

	public Collider2D trigger;

	public WheelJoint2D wheelFront;
	public WheelJoint2D wheelBack;

	public Vector2 groundNormal;
	public float groundNormalDot;

	public PhysicsObject raycastGroundPhysicsObject;

	public GameObject groundHitObject;
	public Vector3 groundPoint;

	public string terrainTag;

	public Vector3 lastMovingPos;
	public Vector3 deltaMovingPos;

	[HideInInspector]
	public RotatingBlock windmill;
	public float lastMovingRot;
	public float deltaMovingRot;

	ContactFilter2D filter;
	Collider2D[] results;

	const string untagged = "Untagged";
	const string grass = "Grass";
	const string slippery = "Slippery";

	void Awake()
	{
		trigger = GetComponent<Collider2D>();
		filter = new ContactFilter2D();
		filter.SetLayerMask(mask);
		// Holds at most five overlaps, so any further colliders under the player are ignored.
		results = new Collider2D[5];
	}

	void FixedUpdate()
	{

		trigger.enabled = player.data != null;

		UpdateGrounded();
	}

	/// <summary>
	/// Each physics step, moves the player by however far the PhysicsObject beneath them moved
	/// since the last step, so the player rides along with it.
	/// </summary>
	IEnumerator UpdateMove()
	{
		while (true) {
			if (raycastGroundPhysicsObject != null) {
				deltaMovingPos = raycastGroundPhysicsObject.transform.position - lastMovingPos;
				player.transform.Translate(deltaMovingPos, Space.World);
				lastMovingPos = raycastGroundPhysicsObject.transform.position;
			}
			yield return new WaitForFixedUpdate();
		}
	}

	void OnTriggerStay2D(Collider2D coll)
	{
		if (player.data != null) {
			if (coll.gameObject.tag.Equals(waterDetectTag)) {
				if (player.isMine) {
					if (player.CanWaterSlide()) {

						// Probes one unit above to one unit below the player; the hit distance is
						// 0 when the probe finds no water.
						var waterHitt = Physics2D.Linecast((Vector2)player.transform.position + (Vector2)player.transform.up, (Vector2)player.transform.position - (Vector2)player.transform.up, watermask);
						floating = waterHitt.distance != 0;
						if (floating) {
							var playerV = player.rb.velocity;
							// Only downward speed is cancelled, so jumps out of the water keep
							// their speed; the rotation eases back toward upright.
							if (playerV.y < 0) {
								player.rb.velocity = new Vector2(player.rb.velocity.x, 0);
								player.transform.rotation = Quaternion.Slerp(player.transform.rotation, Quaternion.identity, 12 * Time.deltaTime);
							}
						}
					} else {
						floating = false;
					}
					touchingWater = true;
				} else {
					touchingWater_online = true;
				}
			}

			if (coll.gameObject.GetComponentInParent<Windmill>() != null) {
				// Adds one physics step of time for every windmill collider the trigger stays in.
				player.data.stats[PlayerData.Stat.windmillTime] += Time.fixedDeltaTime;
			}
		}
	}

	void UpdateGrounded()
	{
		grounded = trigger.IsTouchingLayers(mask);
		if (!grounded) {
			terrainTag = "";
		} else {
			// OverlapCollider fills slots from the start and leaves the rest null, so the array is
			// recreated to clear old entries.
			results = new Collider2D[5];
			trigger.OverlapCollider(filter, results);
			bool foundNonSlippery = false;
			bool foundSlippery = false;
			// The last non-slippery collider wins, taking the tag of its rigidbody's object when
			// it has one. Slippery is reported only when every collider found is slippery.
			for (int i = 0; i < results.Length; i++) {

				if (results[i] != null) {
					if (results[i].attachedRigidbody != null && results[i].attachedRigidbody.transform != null) {
						if (!results[i].attachedRigidbody.transform.gameObject.tag.Equals(slippery)) {
							terrainTag = results[i].attachedRigidbody.transform.gameObject.tag;
							foundNonSlippery = true;
						} else {
							foundSlippery = true;
						}
					} else {
						if (!results[i].transform.gameObject.tag.Equals(slippery)) {
							terrainTag = results[i].transform.gameObject.tag;
							foundNonSlippery = true;
						} else {
							foundSlippery = true;
						}
					}
				}
			}
			if (!foundNonSlippery) {
				if (foundSlippery) {
					terrainTag = slippery;
				}
			}
		}

		touchingPhysicsObject = trigger.IsTouchingLayers(kinematicMask);

		CalculateDot();
	}

	void OnTriggerExit2D(Collider2D coll)
	{
		if (coll.gameObject.tag.Equals(waterDetectTag)) {
			if (player.isMine) {
				touchingWater = false;
				floating = false;
			} else {
				touchingWater_online = false;
			}
		}

		PhysicsObject physObj = coll.gameObject.GetComponent<PhysicsObject>();
		if (physObj != null) {
			physObj.RemovePlayer();
		}
	}

	void OnTriggerEnter2D(Collider2D coll)
	{
		// Tests the collider's layer bit against terrainLayer; for example, layer 8 is bit 256.
		// HitGround fires only when the player goes from airborne to grounded.
		if (player.terrainLayer == (player.terrainLayer | (1 << coll.gameObject.layer))) {
			if (grounded == false) {
				grounded = true;
				player.HitGround();
			}
		}

		CheckWindmillAnchor();

		Rigidbody2D physRB = coll.GetComponent<Rigidbody2D>();
		PhysicsObject physObj = coll.gameObject.GetComponent<PhysicsObject>();
		if (physObj != null && physRB != null) {
			lastMovingPos = physObj.transform.position;
			lastMovingRot = physObj.transform.eulerAngles.z;
			CalculateDot();
			// Resets the tracked position, angle and previous velocity when landing on a moving
			// object, so its earlier motion is not applied to the player.
			player.prevVelocity = Vector3.zero;
		}
	}

	void CalculateDot()
	{
		if (grounded) {
			// The ray starts one unit above the player along up and is 5 units long.
			// groundNormalDot is 1 on flat ground under an upright player and is clamped to 0 when
			// the normal points sideways or away.
			RaycastHit2D whatAreYouHittingLeroy = Physics2D.Raycast((Vector2)(player.transform.position + player.transform.up), -player.transform.up, 5, mask);
			if (whatAreYouHittingLeroy.collider != null) {
				groundNormal = whatAreYouHittingLeroy.normal;
				groundNormalDot = Mathf.Max(0, Vector2.Dot(player.transform.up, whatAreYouHittingLeroy.normal));
				groundPoint = whatAreYouHittingLeroy.point;
				GameObject hittingObject = whatAreYouHittingLeroy.collider.gameObject;

				if (hittingObject != groundHitObject) {
					groundHitObject = hittingObject;

					PhysicsObject phys = hittingObject.GetComponent<PhysicsObject>();
					if (phys != null && phys != raycastGroundPhysicsObject) {
						// LandForce is skipped only when the old and new objects are parts of
						// balloons sharing the same JellySprite, so moving across one balloon does
						// not count as a new landing.
						if (phys.balloon == null || raycastGroundPhysicsObject == null || (raycastGroundPhysicsObject != null && (raycastGroundPhysicsObject.balloon == null || !phys.balloon.JellySprite.Equals(raycastGroundPhysicsObject.balloon.JellySprite)))) {
							phys.LandForce(player);
						}
					}
					raycastGroundPhysicsObject = phys;
				}
			}

			PhysicsObjectInteract();
		} else {
			// Leaving the ground drops the tracked windmill too, which lets CheckWindmillAnchor
			// latch a new one.
			groundHitObject = null;
			raycastGroundPhysicsObject = null;
			windmill = null;
		}
	}

	void UntrackWindmill()
	{
		windmillGlorp = false;
	}

	public float windmillGravMultiplier {
		get {
			// Angular speed is capped at the maximum, so t is at most 1. For example, with min
			// 100, max 300 and speed 200, t is 0.5, and the multiplier is minGrav plus the curve
			// at 0.5 times (maxGrav - minGrav).
			if (glorpingOnWindmill && windmill) {
				float maxTorque = player.settings.windmillGlorpTorque_max;
				float minTorque = player.settings.windmillGlorpTorque_min;
				float maxGrav = player.settings.windmillGravMultiplier_max;
				float minGrav = player.settings.windmillGravMultiplier_min;
				float tor = Mathf.Min(Mathf.Abs(windmill.rb.angularVelocity), maxTorque);
				float t = (tor - minTorque) / (maxTorque - minTorque);
				float mult = minGrav + player.settings.windmillGlorpCurve.Evaluate(t) * (maxGrav - minGrav);
				return mult;
			}
			return 1;
		}
	}

	public bool glorpingOnWindmill {
		get {
			if (windmillGlorp) {
				return true;
			}
			// After the timed window ends, the glorp stays on while the windmill spins at least
			// windmillGlorpTorque_min.
			if (windmill && Mathf.Abs(windmill.rb.angularVelocity) >= player.settings.windmillGlorpTorque_min) {
				return true;
			}
			return false;
		}
	}

	public void CheckWindmillAnchor()
	{
		RaycastHit2D whatAreYouHittingLeroy = Physics2D.Raycast((Vector2)(player.transform.position + player.transform.up), -player.transform.up, 5, mask);
		if (whatAreYouHittingLeroy.collider != null) {

			RotatingBlock block = whatAreYouHittingLeroy.collider.GetComponentInParent<RotatingBlock>();
			if (block != null) {
				// Only latches when no windmill is tracked; the timer then clears windmillGlorp
				// through UntrackWindmill.
				if (!windmill) {
					windmill = block;
					windmillGlorp = true;
					Invoke("UntrackWindmill", player.settings.windmillGlorpTime);
				}
			}
		}
	}

	void PhysicsObjectInteract()
	{
		// Runs every grounded physics step, so the object under the player keeps getting conveyor
		// and latent-gravity updates.
		if (raycastGroundPhysicsObject != null) {
			raycastGroundPhysicsObject.Conveyor(player, groundNormal);
			raycastGroundPhysicsObject.AddLatentGravity(player.transform.position, player.data.playerNum);
		}
	}
}
