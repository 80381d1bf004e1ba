/*
 * Acts as a virtual gamepad for a bot-controlled player, with subclasses steering it by overriding
 * the empty event hooks and calling the protected aim, move, evade and threat helpers.
 * TakeOverData binds a PlayerControlsBot built around this brain to a PlayerData, and most other
 * methods then read that data's player. "Pressed" flags and pending taps are cleared by
 * ResetButtons every Update, "held" flags persist until released, and a long jump keeps jump held
 * for twice the player's long-jump window. Shot pacing and aim hesitation use shared timers that
 * OnRoundStarted rerolls through an EventManager subscription made in OnEnable. Query methods
 * return angles in radians relative to the player's right axis, shell landing points predicted by
 * PhysPredict, and ray distances to terrain.
 */
using UnityEngine;
using System.Collections.Generic;
using TANKS;

public class BotBrain : MonoBehaviour
{
	//quick fire stuff
	protected const float SHOT_DIST_THRESHOLD = 3f;
	/// <summary>
	/// IsSafe rejects points closer than this to the left, right or bottom map edge when the level
	/// has a blast zone.
	/// </summary>
	protected const float BOUNDARY_THRESHOLD = 10f;
	/// <summary>
	/// Radius of the terrain overlap check that IsSafe runs near the bottom edge.
	/// </summary>
	protected const float TARGET_DISTANCE_THRESHOLD = 2f;

	//public logic data
	[HideInInspector] public bool fireHeld;
	[HideInInspector] public bool firePressed;
	[HideInInspector] public bool jumpPressed;
	[HideInInspector] public bool jumpHeld;
	[HideInInspector] public bool slidePressed;
	[HideInInspector] public bool slideHeld;
	[HideInInspector] public bool honkPressed;
	[HideInInspector] public bool honkHeld;
	[HideInInspector] public float horizontalAxis;
	[HideInInspector] public float verticalAxis;
	[HideInInspector] public PlayerControlsBot controls;
	[HideInInspector] public PlayerData data;
	/// <summary>
	/// Built in Awake from terrainMask; only its layer mask is read, by TerrainRaycast.
	/// </summary>
	protected ContactFilter2D filter;
	protected LayerMask terrainMask;
	/// <summary>
	/// Set by Jump(true) and advanced in ResetButtons, which releases jump once the timer runs out.
	/// </summary>
	private bool longJumping;
	private float longJumpTimer;
	/// <summary>
	/// Set by TapFire; the next ResetButtons releases fire and sets preventFire for that frame, so
	/// a press in the same frame is refused.
	/// </summary>
	protected bool tapFire;
	protected bool preventFire;
	/// <summary>
	/// Set by AutoAim when the current cannon angle's predicted shot lands near a valid target;
	/// cleared only after AutoAim fires.
	/// </summary>
	public bool aiming;
	/// <summary>
	/// Together with shotDelay this enforces a gap between shots: SetFireHeld refuses to release
	/// fire, and AutoAim waits, until Time.time reaches lastShotTime + shotDelay.
	/// </summary>
	protected float lastShotTime;
	protected float shotDelay;
	/// <summary>
	/// Counts down by deltaTime on frames where AutoAim sees a target, and AutoAim only fires once
	/// it reaches zero; autoAimError is a degree offset added to the chosen cannon angle.
	/// </summary>
	protected float autoAimDelay;
	protected float autoAimError;
	/// <summary>
	/// Counts direction reversals while grounded in AutoMove; reset when airborne and at round
	/// start.
	/// </summary>
	protected int numTurnsOnGround;

	[Range (0.0f, 2.0f)]
	public float shotDelayMin;	//A bot fires randomly between
	[Range (0.0f, 2.0f)]
	public float shotDelayMax;	//some time in this range after
	[Range (0.0f, 2.0f)]		//an aim locks on to a player
	public float aimDelayMin;	//Before which it will shoot and
	[Range (0.0f, 2.0f)]		//reduce to a negative value to
	public float aimDelayMax;	//start firing ASAP after a short
	[Range (0.0f, 45.0f)]		//amount of time
	public float aimErrorMax;	//Bots are sometimes imprecise in their shots, and take a bit of time to decide to shoot or not

	/// <summary>
	/// Angle sweeps run i = 0..12 inclusive, so each sweep tests 13 angles: 0..135 degrees in 11.25
	/// steps on the ground, and start±180 in 15 degree steps in the air.
	/// </summary>
	private const int PREDICTION_ANGLES = 12;
	/// <summary>
	/// FindSafety casts this many rays, spaced 30 degrees apart.
	/// </summary>
	private const int RAYCASTS = 12;

	/// <summary>
	/// Maps RandomFloat r to min + r*(max-min); for example r = 0.5 with a range of 0.2..1.0 gives
	/// 0.6.
	/// </summary>
	private float GetShotDelay()
	{
		return GameManager.instance.RandomFloat () * (shotDelayMax - shotDelayMin) + shotDelayMin;
	}
	private float GetAutoAimDelay()
	{
		return GameManager.instance.RandomFloat () * (aimDelayMax - aimDelayMin) + aimDelayMin;
	}
	private float GetAutoAimError()
	{
		// Maps r to r*2*max - max, so r = 0.25 with aimErrorMax 20 gives an error of -10 degrees.
		return GameManager.instance.RandomFloat () * 2f * aimErrorMax - aimErrorMax;
	}
	/// <summary>
	/// Rerolls the hesitation time and the aim error together, so each aiming attempt gets a fresh
	/// pair.
	/// </summary>
	private void ResetAutoAimDelay()
	{
		autoAimDelay = GetAutoAimDelay ();
		autoAimError = GetAutoAimError ();
	}
	private void ReduceAutoAimDelay()
	{
		autoAimDelay -= Time.deltaTime;
	}

	protected virtual void Awake()
	{
		// These layers count as terrain for every raycast, linecast and overlap check in this
		// class.
		terrainMask = LayerMask.GetMask (new string[] { "Terrain", 
													    "TerrainIsland",
													    "CrateNoStick", 
													    "TerrainNoTexture", 
													    "TerrainShellPassthrough",
														"KinematicCrate",
														"DynamicCrate" 
													  });
		filter = new ContactFilter2D();
		filter.layerMask = terrainMask;
		filter.useLayerMask = true;
	}

	private void Start () 
	{
	}

	private void Update () 
	{
		// Clears one-frame inputs each frame, so any press set by the helpers lives only until the
		// next Update.
		ResetButtons ();
	}

	/// <summary>
	/// Ignored without a player or while jump is held, which covers an ongoing long jump. A
	/// grounded long jump also holds jump and starts the long-jump timer; every other case is a
	/// one-frame press.
	/// </summary>
	public void Jump(bool longJump)
	{
		if (data.player == null || jumpHeld)
			return;

		if (data.player.IsGrounded()) {
			if (longJump) {
				jumpPressed = true;
				jumpHeld = true;
				longJumping = true;
			}
			else
				jumpPressed = true;
		}
		else
			jumpPressed = true;
	}

	public void SetFireHeld(bool held)
	{
		// A press is refused while fire is blocked for the frame after a tap, or while fire is
		// already held.
		if (held) {
			if ((preventFire || fireHeld))
				return;
		}
		// A release is refused until the shot delay has passed; once accepted, it restarts the
		// timer with a newly rolled delay.
		if (!held && fireHeld) {
			if (Time.time < lastShotTime + shotDelay)
				return;
			lastShotTime = Time.time;
			shotDelay = GetShotDelay ();
		}
			
		fireHeld = held;
		// Mirrors held, so a release clears the pressed flag as well.
		firePressed = held;
	}

	public void SetSlideHeld(bool held)
	{
		// Pressing again while already held is ignored, so slidePressed is not raised a second
		// time.
		if (held && slideHeld)
			return;
		slideHeld = held;
		slidePressed = held;
	}

	////////events
	public virtual void OnDeath(int type)
	{
	}
	public virtual void OnWin()
	{
	}
	public virtual void OnShellImpact(int shellCode)
	{
	}
	public virtual void OnShellDestroyed(int shellCode)
	{
	}
	public virtual void OnKill(int type)
	{
	}
	public virtual void OnSuicide(int shellCode = -1)
	{
	}
	public virtual void OnLaunchShell(int shellCode)
	{
	}
	public virtual void OnTimerScam()
	{
	}
	public virtual void OnLand(bool upright)
	{
	}

	/// <summary>
	/// Clears steering and fire state for a new round and rerolls the aim timing; lastShotTime is
	/// set to now so the first shot of the round waits a full shotDelay.
	/// </summary>
	protected virtual void OnRoundStarted()
	{
		horizontalAxis = 0;
		tapFire = false;
		preventFire = false;
		SetFireHeld (false);
		jumpHeld = false;
		ResetAutoAimDelay ();
		lastShotTime = Time.time;
		numTurnsOnGround = 0;
		shotDelay = GetShotDelay ();
	}

	void OnEnable()
	{
		// Subscribing here and unsubscribing in OnDisable means a disabled bot receives no round
		// resets.
		EventManager.OnRoundStarted += OnRoundStarted;
	}
	void OnDisable()
	{
		EventManager.OnRoundStarted -= OnRoundStarted;
	}

	///control methods below are final
	public void TakeOverData(PlayerData d)
	{
		// Must run before the query and steering helpers, since they read data.player from the
		// PlayerData assigned here.
		controls = new PlayerControlsBot(this);
		d.Initialize(controls);
		data = d;
		data.bot = true;
	}

	public void ResetButtons()
	{
		firePressed = false;
		jumpPressed = false;
		slidePressed = false;
		honkPressed = false;

		// Jump stays held for up to twice the long-jump window; a window of 0.25 releases it after
		// 0.5 seconds, or immediately if the player is gone.
		if (longJumping) {

			longJumpTimer += Time.deltaTime;
			if (data.player == null || longJumpTimer >= data.player.settings.longJumpWindow * 2f) {
				longJumpTimer = 0f;
				longJumping = false;
				jumpHeld = false;
			}
		}

		// Cleared every frame and set again only right after a tap, so the block lasts exactly one
		// frame.
		preventFire = false;
	
		if (tapFire) 
		{
			tapFire = false;
			fireHeld = false;
			preventFire = true;
		}
	}

	//Get the other living players
	public List<Player> GetOtherPlayers()
	{
		List<Player> others = new List<Player> ();
		foreach (PlayerData d in GameManager.instance.GetLivingPlayers ()) 
		{
			// Skips entries without a spawned player and this bot's own entry; teammates are still
			// included, and callers filter them with IsFriendly.
			if (d.player != null && d != this.data)
				others.Add (d.player);
		}
		return others;
	}

	//Get other shells
	public List<ShellScript> GetOtherShells()
	{
		List<ShellScript> others = new List<ShellScript> ();
		foreach (ShellScript s in GameManager.instance.shellList) 
		{
			// Keeps every shell whose daddy is not this bot's data.
			if (s.daddy != this.data)
				others.Add (s);
		}
		return others;
	}

	//terrain 
	public float[] TerrainRaycast(int numCasts)
	{
		// Spreads numCasts rays evenly around the circle, starting at the player's z rotation; 4
		// casts at rotation 30 aim at 30, 120, 210 and 300 degrees.
		float angleRange = 360f / numCasts;
		float[] results = new float[numCasts];
		// Without data or a player, the result is an array of zeros.
		if (!data || !data.player)
			return results;
		float startAngle = data.player.transform.rotation.eulerAngles.z;
		for (int i = 0; i < results.Length; i++)
		{
			Vector2 dir = new Vector2(Mathf.Cos(startAngle * Mathf.Deg2Rad), Mathf.Sin(startAngle * Mathf.Deg2Rad));
			RaycastHit2D raycast = Physics2D.Raycast(data.player.transform.position, dir, 100f, filter.layerMask.value);
			if (raycast.collider != null)
			{
				results[i] = raycast.distance;
			}
			else
				results[i] = 100f;
			startAngle += angleRange;
		}
		return results;
	}

	//positions
	public Vector3 GetPredictedShotPosition()
	{
		if (data.player) {
			int spin = 0;
			// Spin is passed only while a super spin smash is triggered in the air, rounded from
			// the horizontal move input.
			if (data.player.SuperSpinSmashTriggered () && !data.player.ground.grounded)
				spin = Mathf.RoundToInt (data.player.GetMoveX ());
			float force, decay;
			data.player.GetChargeVelocity (out force, out decay);
			Vector3[] points = PhysPredict.PredictProjectileWithCurvature (data.player.viewUtil.shellSpawn.position,
																		   data.player.cannon.transform.up * force,
																		   data.player.shell.GetComponent<Rigidbody2D> ().gravityScale,
																		   1.5f, spin,
																		   data.player.shell.GetComponent<ShellScript> (),
																		   data.player.LaserActive (),
																		   false);

			// The last predicted point is used as the landing position; an empty prediction, or a
			// missing player, yields the zero vector.
			if (points.Length > 0)
				return points [points.Length - 1];
		}

		return new Vector3 ();
	}
	//this one gets the predicted shot at a certain angle from the cannon's current position
	public Vector3 GetPredictedShotPosition(float cannonAngle)
	{
		if (data.player) {
			int spin = 0;
			if (data.player.SuperSpinSmashTriggered () && !data.player.ground.grounded) {
				spin = Mathf.RoundToInt (data.player.GetMoveX ());
			}
			float force, decay;
			data.player.GetChargeVelocity (out force, out decay);
			Vector2 cannonPos = data.player.cannon.transform.position;
			// Rebuilds the spawn point by rotating the cannon-to-spawn distance to the body angle
			// plus cannonAngle; a body at 10 degrees and cannonAngle 45 aim along 55 degrees.
			float cannonTangent = Vector2.Distance (cannonPos, data.player.viewUtil.shellSpawn.position);
			float currentAngle = data.player.transform.eulerAngles.z;
			float totalAngle = currentAngle + cannonAngle;
			Vector2 dir = new Vector2 (Mathf.Cos (totalAngle * Mathf.Deg2Rad), Mathf.Sin (totalAngle * Mathf.Deg2Rad));
			Vector2 shellSpawn = cannonPos + cannonTangent * dir;
			// Unlike the other overload, this one passes the PhantomShells mod state to the
			// prediction.
			bool phantom = data.ModActive (ModManager.Mod.PhantomShells) ;
			Vector3[] points = PhysPredict.PredictProjectileWithCurvature (shellSpawn,
																		   dir * force,
																		   data.player.shell.GetComponent<Rigidbody2D> ().gravityScale,
																		   1.5f, spin,
																		   data.player.shell.GetComponent<ShellScript> (),
																		   data.player.LaserActive (),
																		   phantom);
			if (points.Length > 0)
				return points[points.Length - 1];
			
		}
		return new Vector3 ();
	}
	//NOTE THAT SOME OF THESE FUNCTIONS RETURN ANGLES IN RADIANS
	public void GetRelativePosition(Vector3 pos, out float angle, out float magnitude, out bool withinLOS)
	{
		if (!data.player) {
			angle = 0f;
			magnitude = 0f;
			withinLOS = false;
			return;
		}
		Vector3 diff = pos - data.player.transform.position;
		// The signed angle from the player's right axis to the target is measured about -Z, so it
		// grows clockwise, and it is converted to radians.
		angle = Vector3.SignedAngle (data.player.transform.right, diff, Vector3.back) * Mathf.Deg2Rad;
		magnitude = Vector3.Distance (pos, data.player.transform.position);
		// Line of sight means no terrain-layer collider lies between the player and the target.
		RaycastHit2D hit = Physics2D.Linecast (data.player.transform.position, pos, terrainMask);
		withinLOS = (hit.collider == null);
	}

	public void GetRelativePosition(Vector3 pos, out float angle, out float magnitude, out float withinLOS)
	{
		if (!data.player) {
			angle = 0f;
			magnitude = 0f;
			withinLOS = 0f;
			return;
		}
		Vector3 diff = pos - data.player.transform.position;
		angle = Vector3.SignedAngle (data.player.transform.right, diff, Vector3.back) * Mathf.Deg2Rad;
		magnitude = Vector3.Distance (pos, data.player.transform.position);
		RaycastHit2D hit = Physics2D.Linecast (data.player.transform.position, pos, terrainMask);
		// Same as the bool overload, but line of sight is reported as 1 or 0.
		withinLOS = (hit.collider == null) ? 1f : 0f;
	}

	public void GetRelativePositionNoLOS(Vector3 pos, out float angle, out float magnitude)
	{
		if (!data.player) {
			angle = 0f;
			magnitude = 0f;
			return;
		}
		Vector3 diff = pos - data.player.transform.position;
		angle = Vector3.SignedAngle (data.player.transform.right, diff, Vector3.back) * Mathf.Deg2Rad;
		magnitude = Vector3.Distance (pos, data.player.transform.position);
	}

	public void GetRelativeTrajectory(Rigidbody2D rb, out float angle, out float magnitude)
	{
		if (!data.player) {
			angle = 0f;
			magnitude = 0f;
			return;
		}

		// Gives the angle between the body's velocity and the direction from the body to this
		// player, along with the body's speed.
		Vector3 velocity = rb.velocity;
		Vector3 diff = data.player.transform.position - rb.transform.position;
		bool playerFurther = rb.transform.position.x > data.player.transform.position.x;

		angle = Vector3.SignedAngle (velocity, diff, Vector3.back) * Mathf.Deg2Rad;
		// Negated when the body is to the right of the player, so mirror-image approaches from
		// either side give the same angle.
		if (playerFurther) {
			angle = -angle;
		}
		magnitude = rb.velocity.magnitude;
	}

	public void GetRelativeTrajectory(ShellScript s, out float angle, out float magnitude)
	{
		GetRelativeTrajectory (s.GetComponent<Rigidbody2D> (), out angle, out magnitude);
	}

	public void GetRelativeTrajectory(Player p, out float angle, out float magnitude)
	{
		GetRelativeTrajectory (p.GetComponent<Rigidbody2D> (), out angle, out magnitude);
	}

	/// <summary>
	/// Gives the player's own velocity direction relative to its right axis, in radians; there is
	/// no null guard here.
	/// </summary>
	public void GetPlayerTrajectory(out float angle, out float magnitude)
	{
		angle = Vector3.SignedAngle (
			data.player.transform.right, 
			data.player.rb.velocity, 
			Vector3.back) * Mathf.Deg2Rad;
		magnitude = data.player.rb.velocity.magnitude;
	}

	/// <summary>
	/// Same as GetRelativeTrajectory without the sign flip by side, and without a player check.
	/// </summary>
	public void GetRelativeTrajectoryNoInflection(Rigidbody2D rb, out float angle, out float magnitude)
	{
		angle = Vector3.SignedAngle (
			rb.velocity, 
			data.player.transform.position - rb.transform.position,
			Vector3.back) * Mathf.Deg2Rad;
		magnitude = rb.velocity.magnitude;
	}

	public void GetRelativeTrajectoryNoInflection(ShellScript s, out float angle, out float magnitude)
	{
		GetRelativeTrajectoryNoInflection (s.GetComponent<Rigidbody2D> (), out angle, out magnitude);
	}
	public void GetRelativeTrajectoryNoInflection(Player p, out float angle, out float magnitude)
	{
		GetRelativeTrajectoryNoInflection (p.GetComponent<Rigidbody2D> (), out angle, out magnitude);
	}
		
	public float GetCannonAngle()
	{
		if (!data.player)
			return 0f;
		// Radians; GetCannonAngleDegrees returns the same value in degrees for the sweeps in
		// AutoAim.
		return data.player.GetRealCannonAngle (data.player.cannonAngle) * Mathf.Deg2Rad;
	}

	public float GetCannonAngleDegrees()
	{
		if (!data.player)
			return 0f;
		return data.player.GetRealCannonAngle (data.player.cannonAngle);
	}

	public float GetMapVerticalLocation()
	{
		// Normalises height to the map: 0 at the middle, -0.5 at yMin and +0.5 at yMax; with yMin
		// 0, yMax 100 and y 75 this gives (75-50)/100 = 0.25.
		return (data.player.transform.position.y - (TerrainManager.instance.yMax + TerrainManager.instance.yMin) * .5f)
		/ (TerrainManager.instance.yMax - TerrainManager.instance.yMin);
	}

	//helper stuff
	protected bool IsSafe(Vector2 position)
	{
		// Without a blast zone every point is safe. Otherwise a point is unsafe within 10 units of
		// the left or right edge, or within 10 of the bottom when it is also within 5 of it or has
		// no terrain within 2 units.
		return !(GameManager.instance.botHelper.levelHasBlastZone &&
			//stupid position.y - TerrainManager.instance.yMin < 5f fixing a bug that is only present in editor when many lightningballs are spawned
			(position.x - TerrainManager.instance.xMin < BOUNDARY_THRESHOLD ||
			TerrainManager.instance.xMax - position.x < BOUNDARY_THRESHOLD ||
			(position.y - TerrainManager.instance.yMin < BOUNDARY_THRESHOLD &&
				(position.y - TerrainManager.instance.yMin < 5f ||
					Physics2D.OverlapCircle (position, TARGET_DISTANCE_THRESHOLD, terrainMask) == null))));
		//if the blast zone boundary is less than 10 units away, return false, or likewise if there is no land in the down scenario
	}

	protected void TapFire()
	{
		// Does nothing while a tap is pending or fire is blocked for this frame.
		if (tapFire || preventFire)
			return;

		SetFireHeld (true);
		tapFire = true;
		// Restarting the shot timer here keeps the next tap, and any fire release, at least one
		// shotDelay away.
		lastShotTime = Time.time;
		shotDelay = GetShotDelay ();
	}

	//auto aims the cannon in the direction of the enemy
	protected bool AutoAim()
	{
		bool result = false;
		// With no ammo, or while a tap is still pending, the method returns false.
		if (data.player.ammo == 0)
			return false;
		if (!tapFire) {
			List<Player> others = GetOtherPlayers ();
			//get predicted shot position with current cannon angle (with error)
			Vector2 predPos = GetPredictedShotPosition (GetCannonAngleDegrees () + autoAimError);
			//Find out if there are any targets reachable
			bool anyThere = true;
			foreach (Player p in others) {
				if (p.invincible || data.IsFriendly (p.data))
					continue;
				anyThere = false;
				float dist = Vector2.Distance (predPos, p.transform.position);
				//if there is, confirm that we are actively aiming at it now
				if (dist <= SHOT_DIST_THRESHOLD && data.player.ammo > 0) {
					aiming = true;
				}
			}
			if (anyThere)
				return false;
			// Once locked on, the bot waits out the aim delay, then the shot delay (returning true
			// while waiting), then taps fire and rerolls its aim.
			if (aiming) {
				if (autoAimDelay > 0f) {
					ReduceAutoAimDelay ();
					return false;
				}
				if (Time.time < lastShotTime + shotDelay)
					return true;
				TapFire ();
				ResetAutoAimDelay ();
				aiming = false;
				result = true;
			}
			else {
				//if we are on the ground, turn and shoot a target
				if (data.player.ground.grounded) {
					// Grounded sweep: the first target hit while the aim delay is still positive
					// spends a frame of the delay and returns false.
					float start = GetCannonAngleDegrees ();
					bool found = false;
					float foundAngle = start;
					for (int i = 0; i <= PREDICTION_ANGLES; i++) {
						float angle = i * 11.25f;
						predPos = GetPredictedShotPosition (angle);
						foreach (Player p in others) {
							if (p.invincible || data.IsFriendly (p.data))
								continue;
							float dist = Vector2.Distance (predPos, p.transform.position);
							if (dist <= SHOT_DIST_THRESHOLD) {
								if (autoAimDelay > 0f) {
									ReduceAutoAimDelay ();
									return false;
								}
								// Among hitting angles, keeps the one closest to the current
								// cannon angle.
								if (!found || Mathf.Abs (angle - start) < Mathf.Abs (foundAngle - start))
									foundAngle = angle;
								found = true;
							}
						}
					}

					// Depending on facing and on which side of the current angle the hit lies,
					// fire is released, fire is held (with a hop when the hit is within 30 degrees
					// past 90), or the bot drives away to turn around; found 100 while flipped
					// holds fire and hops.
					if (found) {
						foundAngle += autoAimError;
						result = true;
						//face the angle to hit
						if (data.player.Flipped ()) {
							//angle reducing means downward angles on the right side
							//angle increasing means upward angles on the right side
							if (start < foundAngle) {
								SetFireHeld (false);
							}
							else if (foundAngle >= 90f) {
								SetFireHeld (true);
								if (foundAngle < 90f + 30f)
									Jump (false);
							}
							else {
								SetFireHeld (false);
								horizontalAxis = 1f;
							}
						}
						else {
							//angle increasing means downward angles on left side
							//angle decreasing means upward angles on left side
							if (start > foundAngle) {
								SetFireHeld (false);
							}
							else if (foundAngle <= 90f) {
								SetFireHeld (true);
								if (foundAngle > 90f - 30f)
									Jump (false);
							}
							else {
								SetFireHeld (false);
								horizontalAxis = -1f;
							}
						}
					}
					else {
						SetFireHeld (false);
					}
				}
				//otherwise, if we are in the air, turn the cannon and face the direction of the target, then shoot
				else { 
					//angle increasing means turn left
					//angle decreasing means turn right
					float start = GetCannonAngleDegrees ();
					bool found = false;
					float foundAngle = start;
					//angle is increasing
					for (int i = 0; i <= PREDICTION_ANGLES; i++) {
						// Air sweep in 15 degree steps, first upward from the current angle (i = 3
						// tests start+45), then downward; the bot spins toward the closest hit.
						float angle = i * 360f / (2f * PREDICTION_ANGLES) + start;
						predPos = GetPredictedShotPosition (angle);
						foreach (Player p in others) {
							if (p.invincible || data.IsFriendly (p.data))
								continue;
							float dist = Vector2.Distance (predPos, p.transform.position);
							if (dist <= SHOT_DIST_THRESHOLD) {
								if (autoAimDelay > 0f) {
									ReduceAutoAimDelay ();
									return false;
								}
								if (!found || Mathf.Abs (angle - start) < Mathf.Abs (foundAngle - start))
									foundAngle = angle;
								found = true;
							}
						}
					}
					//angle is decreasing
					for (int i = 0; i <= PREDICTION_ANGLES; i++) {
						float angle = start - i * 360f / (2f * PREDICTION_ANGLES);
						predPos = GetPredictedShotPosition (angle);
						foreach (Player p in others) {
							if (p.invincible || data.IsFriendly (p.data))
								continue;
							float dist = Vector2.Distance (predPos, p.transform.position);
							if (dist <= SHOT_DIST_THRESHOLD) {
								if (autoAimDelay > 0f) {
									ReduceAutoAimDelay ();
									return false;
								}
								if (!found || Mathf.Abs (angle - start) < Mathf.Abs (foundAngle - start))
									foundAngle = angle;
								found = true;
							}
						}
					}
					if (found) {
						foundAngle += autoAimError;
						result = true;
						if (foundAngle > start)
							horizontalAxis = -1;
						else
							horizontalAxis = 1;
					}
					else {
						SetFireHeld (false);
					}
				}
			}

		}
		// Any frame without a result rerolls the aim delay, so a target must stay reachable for
		// the whole delay. The in-loop early returns skip this reroll, which lets the countdown
		// continue.
		if (!result)
			ResetAutoAimDelay ();
		return result;
	}

	//returns the point of terrain that is closest, unless the bot is bordering the very edge of the map
	protected Vector2 FindSafety()
	{
		// Falls back to the map centre when no ray hits safe terrain; otherwise picks the nearest
		// safe hit within 100 units.
		Vector2 dest = new Vector2 ((TerrainManager.instance.xMin + TerrainManager.instance.xMax) * 0.5f,
									(TerrainManager.instance.yMin + TerrainManager.instance.yMax) * 0.5f);
		Vector2 shortestPos = dest;
		float shortestMag = Mathf.Infinity;
		for (int i = 0; i < RAYCASTS; i++) {
			Vector2 dir = new Vector2 (Mathf.Cos (2f * Mathf.PI * i / RAYCASTS),
									   Mathf.Sin (2f * Mathf.PI * i / RAYCASTS));
			RaycastHit2D raycast = Physics2D.Raycast (data.player.transform.position,
													  dir, 100f, terrainMask);
			if (raycast.collider != null && raycast.distance < shortestMag && IsSafe (raycast.point)) {
				shortestPos = raycast.point;
				shortestMag = raycast.distance;
			}
		}
		return shortestPos;
	}

	//moves the character to the position specified
	protected void AutoMove(Vector2 target)
	{
		Vector2 diff = target - (Vector2)data.player.transform.position;
		if (data.player.ground.grounded) {
			// Long-jumps toward targets near the player's up direction, within 45 degrees at
			// difficulty above 1 or 15 at difficulty 1, and always on slippery ground.
			float upAngle = Vector2.SignedAngle (data.player.transform.up, diff);
			if ((Mathf.Abs (upAngle) < 45f && data.botDifficulty > 1) || 
				(Mathf.Abs (upAngle) < 15f && data.botDifficulty == 1) || 
				data.player.ground.terrainTag.Equals ("slippery")) {
				Jump (true);
			}
			else {
				float rightAngle = Vector2.SignedAngle (data.player.transform.right, diff);
				// Moving toward the side that does not match the current facing counts as a turn;
				// after two turns such moves are refused and the bot keeps its axis, picking a
				// side by the 90 degree split only when the axis is zero.
				if (Mathf.Abs (rightAngle) < 60f && (numTurnsOnGround <= 1 || !data.player.Flipped())) {
					horizontalAxis = 1;
					if (data.player.Flipped ())
						numTurnsOnGround++;
				} else if (Mathf.Abs (rightAngle) > 120f && (numTurnsOnGround <= 1|| data.player.Flipped())) {
					horizontalAxis = -1;
					if (!data.player.Flipped ())
						numTurnsOnGround++;
				} else {
					if (horizontalAxis == 0f)
						horizontalAxis = (Mathf.Abs (rightAngle) < 90f) ? 1 : -1;
				}
			}
		}
		else {
			// In the air, the turn count resets.
			numTurnsOnGround = 0;
			RaycastHit2D fwd = Physics2D.Raycast (data.player.transform.position,
				data.player.rb.velocity, 100f, terrainMask);
			// When the velocity already points within 15 degrees of the target, the bot rotates by
			// where the velocity lies relative to its underside.
			if (Mathf.Abs (Vector2.SignedAngle (data.player.rb.velocity, diff)) < 15f) {
				float cAngle = Vector2.SignedAngle (-1f * data.player.transform.up, data.player.rb.velocity);
				if (cAngle > 0f)
					horizontalAxis = -1f;
				else
					horizontalAxis = 1f;
			} else {
				float angle = Vector2.SignedAngle (data.player.transform.up, diff);
				// A boost move is used when a boost is available and the target is in the upper
				// half, the difficulty is 1, or the bot has no ammo; it jumps when aligned within
				// 15 degrees, otherwise it rotates.
				bool boostMove = data.player.HasBoost () &&
					(Mathf.Abs (angle) < 90f || data.botDifficulty == 1
						|| data.player.ammo == 0);
				if (boostMove) {
					if (Mathf.Abs (angle) < 15f) {
						Jump (false);
					}
					else if (angle > 0f) {
						horizontalAxis = -1;
					} else {
						horizontalAxis = 1;
					}
				} else if (data.botDifficulty > 1 || 
					(Time.time - lastShotTime) > shotDelay) {
					// Otherwise the bot points its underside at the target and taps fire once
					// aligned within 15 degrees; at difficulty 1 this waits for the shot delay.
					angle = Vector2.SignedAngle (-1f * data.player.transform.up, diff);
					if (Mathf.Abs (angle) < 15f) {
						if (data.player.ammo > 0)
							TapFire ();
					} else if (angle > 0f) {
						horizontalAxis = -1;
					} else {
						horizontalAxis = 1;
					}
				}
			}
		}
	}

	//moves the character away from the threat position
	protected void AutoEvade(Vector2 threat)
	{
		Vector2 diff = threat - (Vector2)data.player.transform.position;
		if (data.player.ground.grounded) {
			// A threat between 45 and 135 degrees from the right axis makes the bot drive away
			// from it; a threat roughly along the ground makes it long-jump.
			float rightAngle = Mathf.Abs (Vector2.Angle (diff, data.player.transform.right));
			if (rightAngle > 45f && rightAngle < 135f) {
				horizontalAxis = (rightAngle < 90f) ? -1 : 1;
			} else {
				Jump (true);
			}
		} else {
			float currentAngle = Mathf.Abs (Vector2.Angle (data.player.rb.velocity, diff));
			float impendingAngle = Vector2.SignedAngle (diff, data.player.transform.up);
			// Angle is signed, so its sign tells which side the threat is on.
			if (Mathf.Abs (impendingAngle) > 60 && Mathf.Abs (impendingAngle) < 120) {
				if (data.player.HasBoost ()) {
					Jump (false);
				} else {
					TapFire ();
				}
			} else if (impendingAngle < 0f) {
				if (impendingAngle > -90f)
					horizontalAxis = 1f;
				else
					horizontalAxis = -1f;
			} else {
				if (impendingAngle < 90f)
					horizontalAxis = -1f;
				else
					horizontalAxis = 1f;
			}
		}
	}

	//check if a certain shell is a threat to the character (will come close in the next 1-2 seconds)
	protected bool IsThreat(ShellScript s)
	{
		// Predicts the shell's path from its own velocity, gravity and curvature; it counts as a
		// threat only when the endpoint lands within SHOT_DIST_THRESHOLD of this player.
		if (!s.rb || !data.player)
			return false;
		Vector3[] points = PhysPredict.PredictProjectileWithCurvature (s.transform.position, s.rb.velocity,
			s.rb.gravityScale, 1.5f, s.curvature, s, false, false);
		return (points.Length > 0 && 
			Vector2.Distance(points [points.Length - 1], data.player.transform.position) < SHOT_DIST_THRESHOLD);
	}
}
