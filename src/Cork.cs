/*
 * A fired cork shell. Activate detaches it, launches it and enables its colliders 0.1 s later.
 * FixedUpdate picks gravity and drag from active mods and steers toward an opponent with
 * HomingShells. Player hits record a drink event and kill the player; other hits use up bounces.
 * Flat, fast water hits make it skip with rising pitch.
 */
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class Cork : MonoBehaviour {
	public Rigidbody2D corkRigid;
	public PlayerData data;
	bool submerged=false;
	EventInstance skipInstance;
	ParameterInstance skipPitch;
	public float maxSkipAngle;
	public float minSkipSpeed;
	public PlayerOptions settings;
	float skipPitchSlug = 0f;
	float timeSpawned;
	bool corked;

	/// <summary>
	/// Base wall bounces; the second wall hit destroys the cork unless mods raise the count.
	/// </summary>
	int bounces = 2;
	
	// Use this for initialization
	void Start () {

		// One skip event instance is reused for every skip; OnDestroy releases it.
		skipInstance = RuntimeManager.CreateInstance("event:/Bullet_Skip");
		skipInstance.getParameter("pitchScale", out skipPitch);
		ActivateMods();
		timeSpawned = Time.time;

	}

	public void Activate(Vector2 vel)
	{
		gameObject.transform.parent = null;
		corkRigid.simulated = true;
		corkRigid.velocity = vel;
		// Replaces the scale set in ActivateMods with .7 for BigShells or .35 otherwise.
		if(data.ModActive(ModManager.Mod.BigShells))
		{
			transform.localScale = new Vector3(.7f,.7f,.7f);
		}
		else
		{
			transform.localScale = new Vector3(.35f,.35f,.35f);
		}
		GetComponentInChildren<MeshRenderer>().material.SetFloat("_OutlineWidth", .3f);
		GetComponentInChildren<MeshRenderer>().material.SetColor("_OutlineColor", data.character.color);
		GetComponentInChildren<ParticleSystem>().Play();

		// Colliders stay in their prefab state until this delayed call enables them all.
		Invoke("ActivateColliders", .1f);

	}

	void ActivateColliders()
	{
		Collider2D[] cols = GetComponentsInChildren<Collider2D>();
		foreach(Collider2D col in cols)
		{
			col.enabled = true;
		}
	}

	void Update()
	{
		if (corkRigid.simulated) {
			// Points the cork along its travel direction, which is also the axis HomingIn pushes
			// along.
			transform.up = corkRigid.velocity;
		}
	}
	
	void FixedUpdate () {

		if (data == null)
		{
			return;
		}

		// SpookyShells removes gravity only for spookyShellTime after Start; after that, the
		// Lobbers or default branch applies.
		if (data.ModActive(ModManager.Mod.SpookyShells) && Time.time - timeSpawned < data.settings.spookyShellTime)
		{
			corkRigid.gravityScale = 0;
			corkRigid.drag = data.settings.spookyShellDrag;
		}
		else if (data.ModActive(ModManager.Mod.Lobbers))
		{
			corkRigid.gravityScale = data.settings.lobberGravity;
			corkRigid.drag = data.settings.lobberDrag;
		}
		else
		{
			corkRigid.drag =0;
			corkRigid.gravityScale = 4;
		}

		if (data.ModActive(ModManager.Mod.HomingShells))
		{
			HomeIn();
		}

	}

	void ActivateMods()
	{
		if (data.ModActive(ModManager.Mod.BouncierShells))
		{
			// Bouncier gives 5 bounces and Bouncy gives 3; Lobbers below overrides both with 10.
			bounces += 3;
		}
		else if (data.ModActive(ModManager.Mod.BouncyShells))
		{
			bounces++;
		}

		if (data.ModActive(ModManager.Mod.Lobbers))
		{
			bounces = 10;
		}

		if (data.ModActive(ModManager.Mod.BigShells))
		{
			transform.localScale = new Vector3(3,3,3);
		}
	}

	void OnCollisionEnter2D(Collision2D other)
	{
		//On player hit
		Player player = other.gameObject.GetComponent<Player>();
		if (player != null)
		{
			// Only the first player hit records a drink and a death; any player contact destroys
			// the cork.
			if (!corked)
			{
				corked=true;
				player.data.drinkEvents.Add(new DrinkEvent(DrinkEvent.DrinkEventType.Cork, data.playerNum));
				player.Die(Player.ReasonForDeath.Shot, data.playerNum);
				RuntimeManager.PlayOneShot("event:/Impact_Tank");
				player.rb.constraints = RigidbodyConstraints2D.None;
				if (GameManager.IsOnWinScreen() && EndgameManager.instance != null)
				{
					foreach(SpeechBubble b in EndgameManager.instance.bubbles)
					{
						if (b.data == player.data)
						{
							// On the win screen, the struck player's bubble shakes and the player
							// is pushed opposite the collision's relative velocity, times 100.
							player.rb.AddForce(other.relativeVelocity * -100);
							b.LoseShake();
						}
					}
				}
				
			}
			Destroy(gameObject);
		}
		else
		{
			//bounces off walls
			bounces--;
			// Every non-player contact uses up one bounce, and this runs before the count is
			// checked.
			ParticleManager.instance.spawnBumpSpark(other.contacts[0].point, 20f);
			FMODUnity.RuntimeManager.PlayOneShot("event:/Cork_Bounce", MusicManager.instance.normalizeSoundPosition(transform.position));
			if(bounces <=0)
			{
				ShakeManager.instance.Shake(.1f);
				Destroy(gameObject);
			}
		}
		

	}

	void OnTriggerEnter2D(Collider2D coll)
    {
		if(coll.gameObject.tag == "Water")
		{
            float angle = Vector2.Angle(corkRigid.velocity, Vector2.right);
            Vector2 vel = corkRigid.velocity;
            bool hasMinSpeed = vel.magnitude >= minSkipSpeed;
            // Flat means within maxSkipAngle of horizontal in either direction; with 20, both 15°
            // and 170° pass.
            bool isHittingFlat = angle <= maxSkipAngle || angle >= 180 - maxSkipAngle;
            if (hasMinSpeed && isHittingFlat)
            {
                // Flips the vertical speed and multiplies it by 1.4, then scales both axes by 0.9.
                // For example, (10, -5) becomes (9, 6.3).
                corkRigid.velocity = new Vector2(corkRigid.velocity.x, -corkRigid.velocity.y * 1.4f) * .9f;
                skipPitch.setValue(skipPitchSlug);
                skipInstance.set3DAttributes(RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
                skipInstance.start();
                // Each skip plays 0.5 higher than the one before.
                skipPitchSlug += .5f;
                ParticleManager.instance.spawnSkipSplash(transform.position);

            }
            else
			{
			    // A non-skipping entry splashes only the first time, since submerged is never
			    // reset.
			    if(!submerged)
                {
				    submerged=true;
				    RuntimeManager.PlayOneShot("event:/Impact_Water", MusicManager.instance.normalizeSoundPosition(transform.position));
				    ParticleManager.instance.spawnSkipSplash(transform.position);
                
			    }
            }
		}
    }


    private void OnDestroy()
    {
		skipInstance.release();
		if (ParticleManager.instance != null)
		{
			ParticleManager.instance.corkDies(transform.position);
		}

    }

	void HomeIn()
	{

		if (!corkRigid)
		{
			return;
		}

		//Chose which player to home in on
		Vector3 targetPos = transform.position;
		// Starts from the cork's own position and keeps any living opponent farther than the
		// current pick. This ends on the farthest opponent, or on no target if there are none.
		List<PlayerData> livingPlayers = GameManager.instance.GetLivingPlayers();
		foreach (PlayerData player in livingPlayers)
		{
			if (player.playerNum != data.playerNum && (player.player.transform.position - transform.position).magnitude > (targetPos - transform.position).magnitude)
			{
				targetPos = player.player.transform.position;
			}
		}


		//Now home in
		Vector3 homingForce = targetPos - transform.position;
		if (homingForce.magnitude > 0 && data.player != null)
		{
			Debug.DrawLine(transform.position, transform.position + homingForce, Color.red);
			// Both projections are homingForce's component along the cork's up axis. The longer
			// one, or backwards on a tie, becomes the push.
			Vector3 forwards = Vector3.Project(homingForce, -transform.up);
			Vector3 backwards = Vector3.Project(homingForce, transform.up);
			Debug.DrawLine(transform.position, transform.position + forwards, Color.green);
			Debug.DrawLine(transform.position, transform.position + backwards, Color.blue);

			Vector3 returnForce = forwards.magnitude > backwards.magnitude ? forwards : backwards;
			// Caps the push at homingShellmax and lifts it to at least homingShellmin. The curve
			// then scales it by the distance to the target.
			returnForce = Vector3.ClampMagnitude(returnForce, settings.homingShellmax);

			if (returnForce.magnitude < settings.homingShellmin)
			{
				returnForce = returnForce.normalized * settings.homingShellmin;
			}

			corkRigid.AddForce(returnForce * settings.homingShellCurve.Evaluate(homingForce.magnitude));
		}
		
	}
}
