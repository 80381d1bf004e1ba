/*
 * Drives the visible side of a player's tank: shader colours and values, tread and wheel motion,
 * the cannon pose, ammo marker feedback, and effects for jumps, shots, slides, lightning and
 * death. Update runs every frame. While the player lives it eases the view to its rest spot,
 * mirrors the cannon, refreshes the shared property block mpb and animates wheels and treads from
 * the player's physics; once dead it pushes only the death thickness. Coroutines run timed effects
 * such as the invulnerability pulse, reload glow, dry-fire flash and fading to invisible. player
 * must be assigned before Start, which caches what the other methods use.
 */
using System.Collections;
using UnityEngine;

public class TankViewUtility : MonoBehaviour
{
	/// <summary>
	/// Must be set from outside before Start runs, since Start and the per-frame methods read its
	/// data, physics state and settings.
	/// </summary>
	[HideInInspector]
	public Player player;

	public MeshRenderer[] mainRenderers;

	public MeshRenderer cannonSecondaryRenderer;

	public MeshRenderer[] secondaryRenderers;

	/// <summary>
	/// Shared block holding rotation, invulnerability, opacity, hue and death values. SetColor
	/// rebuilds it from scratch; Update writes it each frame to the main renderers, the cannon
	/// renderer and both prediction lines.
	/// </summary>
	private MaterialPropertyBlock mpb;

	private const string intensity = "_Invuln";

	/// <summary>
	/// Indexed by the same slot as player.wheelsGO. UpdateWheels reads every slot up to the wheel
	/// count, so this array, activeAxles and activeTreads must be at least that long.
	/// </summary>
	public Transform[] activeWheels = new Transform[8];

	public Transform[] activeAxles = new Transform[8];

	/// <summary>
	/// Rest positions captured in Start; wheel heights in UpdateWheels are offsets from these y
	/// values.
	/// </summary>
	private Vector3[] activeWheelInitPos = new Vector3[8];

	/// <summary>
	/// Update eases the view's local position toward this value each frame, so any displacement
	/// settles back.
	/// </summary>
	public Vector3 viewDefaultPos = new Vector3(0f, 3.5f, 0f);

	public GameObject crown;

	public MegaShapeCircle megaShapeCircle;

	public MegaTracks megaTracks;

	/// <summary>
	/// Knot indices on spline 0 of megaShapeCircle, one per wheel slot; a value of 0 or less leaves
	/// that slot's tread knot untouched.
	/// </summary>
	public int[] activeTreads = new int[8];

	public float treadInVecOutVec = 1f;

	public float treadHeight;

	public float wheelHeight;

	public float hoverFrequency = 20f;

	public float hoverAmplitude = 1f;

	public float hoverTreadFrequency = 20f;

	public float hoverTreadAmplitude = 20f;

	[HideInInspector]
	public bool squanched;

	/// <summary>
	/// Filled in Start from player.wheelsGO; its count bounds every loop in UpdateWheels.
	/// </summary>
	private System.Collections.Generic.List<Transform> wheels;

	public float slippyHeight;

	public float axleHeight;

	[HideInInspector]
	public ParticleSystem.MainModule lightningMain;

	[HideInInspector]
	public ParticleSystem.TrailModule lightningTrail;

	[HideInInspector]
	public ParticleSystem.EmissionModule rocketJumpJetpackEmission;

	[HideInInspector]
	public ParticleSystem.EmissionModule lightningEmission;

	public ParticleSystem smokingGunEmitter;

	[HideInInspector]
	public ParticleSystemRenderer smokingGunRenderer;

	[HideInInspector]
	public ParticleSystemRenderer rocketJumpRenderer;

	[HideInInspector]
	public ParticleSystemRenderer rocketJumpAerialRenderer;

	public ParticleSystem exhaustEmitter;

	public ParticleSystem sparksEmitter;

	[HideInInspector]
	public ParticleSystem.MinMaxCurve slideMinMaxOn;

	[HideInInspector]
	public ParticleSystem.MinMaxCurve slideMinMaxWaterOn;

	[HideInInspector]
	public ParticleSystem.MinMaxCurve slideMinMaxOff;

	public float trackSpeedMultiplier = 1f;

	public GameObject cannon;

	/// <summary>
	/// Character ID of the captain whose hue was last applied, -1 until one is set. SetTeamColor
	/// compares against it to skip a captain that has not changed.
	/// </summary>
	private int teamCaptain = -1;

	[HideInInspector]
	public Animator anim;

	[HideInInspector]
	public Animator cannonAnim;

	public Renderer[] ammoMarker;

	public Renderer[] ammoMarker2;

	/// <summary>
	/// True while DryFire runs; ShootDryFire ignores calls until it clears.
	/// </summary>
	public bool ammoDryFiring;

	public LineRenderer predict;

	public LineRenderer predict2;

	private MaterialPropertyBlock predictMPB;

	public LayerMask predictCol;

	public Collider2D[] gibs;

	public int gibLayer;

	/// <summary>
	/// Opacity sent to _Opacity. 1 is fully shown; while the invisible mod applies it falls toward
	/// -1. RevealInvisible bumps it to 0.5, after which it fades again.
	/// </summary>
	private float invisible = 1f;

	/// <summary>
	/// Keeps TurnInvisible from starting more than once until SetInvisibility(false) clears it.
	/// </summary>
	private bool invisibilityActive;

	public GameObject[] invisibleObjects;

	public Transform shellSpawn;

	public GameObject champagnePrefab;

	[HideInInspector]
	public Champagne champagne;

	public TrailRenderer slideTrail;

	/// <summary>
	/// Stored so UpdateEmitters can reapply the last SetEmitters choice.
	/// </summary>
	[HideInInspector]
	public byte particleSetting;

	public PlayerParticles particles;

	[HideInInspector]
	public bool displayingStars;

	/// <summary>
	/// Last state applied to the little stars, so UpdateStars acts only when displayingStars
	/// changes.
	/// </summary>
	private bool starsGrown;

	/// <summary>
	/// Pulsed between 0 and maxInvulnIntensity by SetInvincible and copied into _Invuln every
	/// living frame.
	/// </summary>
	private float invulnIntensity = 0f;

	private float maxInvulnIntensity = 0.18f;

	[HideInInspector]
	public bool decayInvuln;

	private MaterialPropertyBlock slideMPB;

	/// <summary>
	/// Raised toward maxThiccness by DeathThiccenCoroutine; Update writes it to _DeadThicc only
	/// while the player is dead.
	/// </summary>
	private float deadThiccness;

	private float maxThiccness = 0.7f;

	private float thiccenSpeed = 4f;

	public float trackLerpToZeroCoefficient = 3f;

	private const string shoot = "shoot";

	private const string airshoot = "airshoot";

	private const string color = "_Color";

	private const string teamcolor = "_TeamColor";

	private const string tintcolor = "_TintColor";

	private const string rotation = "_Rotate";

	private Coroutine dryFire;

	private const string mainTexST = "_MainTex_ST";

	private const string opacity = "_Opacity";

	private const string dead = "_DeadThicc";

	private const string scroll = "_Scroll";

	private const string glomp = "glomp";

	private const string parts = "Parts";

	/// <summary>
	/// Handle to the most recently started GlowReload; DryFire stops only this one.
	/// </summary>
	public Coroutine glowReload;

	public bool SAVE_FRAMES;

	private void Awake()
	{
		this.mpb = new MaterialPropertyBlock();
		this.invulnIntensity = 0f;
		// When no second prediction line is assigned, the first is cloned under the same parent,
		// so both share its settings and Start can hide both.
		if (this.predict2 == null)
		{
			this.predict2 = Instantiate(this.predict.gameObject, this.predict.transform.position, this.predict.transform.rotation, this.predict.transform.parent).GetComponent<LineRenderer>();
		}
	}

	private void Start()
	{
		this.smokingGunEmitter.transform.localEulerAngles = new Vector3(-90f, 0f, 0f);
		this.gibLayer = LayerMask.NameToLayer("parts");
		this.wheels = new System.Collections.Generic.List<Transform>();
		// Gathers each wheel transform from the player and records the rest position of the
		// matching active wheel. Slots beyond activeWheels' length, or left null, get no rest
		// position.
		for (int i = 0; i < this.player.wheelsGO.Length; i++)
		{
			this.wheels.Add(this.player.wheelsGO[i].transform);
			if (this.activeWheels.Length > i && this.activeWheels[i] != null)
			{
				this.activeWheelInitPos[i] = this.activeWheels[i].localPosition;
			}
		}
		// SetColor builds a new mpb, so a hue applied here is lost if SetColor runs afterwards.
		// SetTeamColor will not reapply it while the cached captain is unchanged.
		if (ModManager.TeamsActive())
		{
			this.SetTeamColorAwake(this.player.data.team);
		}
		// Gib colliders start disabled.
		for (int j = 0; j < this.gibs.Length; j++)
		{
			this.gibs[j].enabled = false;
		}
		ParticleSystem.MainModule main = this.particles.slideSparksLeft.main;
		main.startColor = this.player.data.character.slideSparkColor;
		ParticleSystem.MainModule main2 = this.particles.slideSparksRight.main;
		main2.startColor = this.player.data.character.slideSparkColor;
		// Constant emission curves of 20, 30 and 0 particles.
		this.slideMinMaxOn = new ParticleSystem.MinMaxCurve(20f);
		this.slideMinMaxWaterOn = new ParticleSystem.MinMaxCurve(30f);
		this.slideMinMaxOff = new ParticleSystem.MinMaxCurve(0f);
		this.anim = base.GetComponentInChildren<Animator>();
		this.cannonAnim = this.cannon.GetComponentInChildren<Animator>();
		this.predict.gameObject.SetActive(value: false);
		this.predict2.gameObject.SetActive(value: false);
		this.predictMPB = new MaterialPropertyBlock();
		this.slideMPB = new MaterialPropertyBlock();
		this.rocketJumpRenderer = this.particles.rocketJumpEmitter.GetComponent<ParticleSystemRenderer>();
		this.rocketJumpAerialRenderer = this.particles.rocketJumpAerial.GetComponent<ParticleSystemRenderer>();
		this.smokingGunRenderer = this.smokingGunEmitter.GetComponent<ParticleSystemRenderer>();
		this.lightningMain = this.particles.lightningParticle.main;
		this.lightningTrail = this.particles.lightningParticle.trails;
		this.lightningEmission = this.particles.lightningParticle.emission;
		this.rocketJumpJetpackEmission = this.particles.rocketJumpJetpack.emission;
		// Lightning starts with zero start speed. SetLightning and UpdateLightning raise it when
		// needed.
		this.lightningMain.startSpeedMultiplier = 0f;
		// The slide trail starts with zero length; UpdateSlideTrail eases it from here.
		this.slideTrail.time = 0f;
		this.particles.littleStars = this.particles.dizzy.GetComponentsInChildren<LittleStar>();
		// Started by name so StopInvincibility can stop it with the string overload. It is skipped
		// outside the arena, in the tutorial and in target mode.
		if (GameManager.instance.PlayingInArena() && !GameManager.IsInTutorial() && !GameManager.IsTargetMode())
		{
			StartCoroutine("SetInvincible");
		}
		// On the win screen, the same invisible-mod or cheater test used in UpdatePropertyBlocks
		// decides whether markers and marked objects are hidden.
		if (GameManager.IsOnWinScreen())
		{
			this.SetInvisibility(PlayerData.ModActive(ModManager.Mod.Invisible, this.player.data) || (this.player.data.cheater && !NetworkManager.isGoldenGod));
		}
	}

	/// <summary>
	/// Hiding only deactivates the markers and invisibleObjects; the fade itself is driven by
	/// UpdatePropertyBlocks. Showing also restores full opacity, re-enables the track object and
	/// renderers switched off by TurnInvisible, and clears invisibilityActive so a later fade can
	/// start again.
	/// </summary>
	public void SetInvisibility(bool invisible)
	{
		for (int i = 0; i < this.ammoMarker.Length; i++)
		{
			((Component)this.ammoMarker[i]).gameObject.SetActive(!invisible);
		}
		for (int j = 0; j < this.ammoMarker2.Length; j++)
		{
			((Component)this.ammoMarker2[j]).gameObject.SetActive(!invisible);
		}
		for (int k = 0; k < this.invisibleObjects.Length; k++)
		{
			this.invisibleObjects[k].gameObject.SetActive(!invisible);
		}
		if (!invisible)
		{
			this.invisibilityActive = false;
			((Component)this.megaTracks).gameObject.SetActive(value: true);
			MeshRenderer[] componentsInChildren = ((Component)this.megaTracks).GetComponentsInChildren<MeshRenderer>();
			foreach (MeshRenderer meshRenderer in componentsInChildren)
			{
				((Renderer)meshRenderer).enabled = true;
			}
			this.invisible = 1f;
			this.mpb.SetFloat("_Opacity", this.invisible);
		}
	}

	public void DeathThiccen()
	{
		StartCoroutine(DeathThiccenCoroutine());
	}

	/// <summary>
	/// Raises deadThiccness at thiccenSpeed per second until it reaches maxThiccness: 0.7 / 4 takes
	/// about 0.175 seconds. The final step can land slightly above 0.7.
	/// </summary>
	private IEnumerator DeathThiccenCoroutine()
	{
		float t = 0f;
		while (t < maxThiccness)
		{
			t += Time.deltaTime * thiccenSpeed;
			deadThiccness = t;
			yield return null;
		}
	}

	/// <summary>
	/// Turning on activates the jetpack object and its emission; turning off only stops emission.
	/// Any exception in the body deactivates the jetpack object instead.
	/// </summary>
	public void SetJetpackEmitter(bool active)
	{
		try
		{
			if (active)
			{
				((Component)particles.rocketJumpJetpack).gameObject.SetActive(active);
			}
			rocketJumpJetpackEmission.enabled = active;
		}
		catch
		{
			((Component)particles.rocketJumpJetpack).gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// character indexes particles.meteorTrails. The trail spawns at the tank, faces along its up
	/// axis, takes the player's current Rigidbody2D velocity and is destroyed after 3 seconds;
	/// point only places the blip.
	/// </summary>
	public void MeteorParticles(int character, Vector3 point)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(particles.meteorTrails[character]);
		gameObject.transform.position = base.transform.position;
		gameObject.transform.forward = base.transform.up;
		ParticleManager.instance.SpawnMeteorBlip(point);
		gameObject.GetComponent<Rigidbody2D>().velocity = player.rb.velocity;
		UnityEngine.Object.Destroy(gameObject, 3f);
	}

	/// <summary>
	/// Colours the lightning trail with the active player at index owner and turns emission on at
	/// speed 1. The default -1, or any negative owner, changes nothing.
	/// </summary>
	public void SetLightning(int owner = -1)
	{
		if (owner > -1)
		{
			lightningTrail.colorOverLifetime = new ParticleSystem.MinMaxGradient(GameManager.instance.activePlayers[owner].character.color);
			lightningEmission.enabled = true;
			lightningMain.startSpeedMultiplier = 1f;
		}
	}

	public void GrowLittleStars()
	{
		for (int i = 0; i < particles.littleStars.Length; i++)
		{
			particles.littleStars[i].Grow();
		}
	}

	public void ShrinkLittleStars()
	{
		for (int i = 0; i < particles.littleStars.Length; i++)
		{
			particles.littleStars[i].Shrink();
		}
	}

	/// <summary>
	/// Grow or Shrink is called once per change of displayingStars, not every frame the flag holds.
	/// </summary>
	private void UpdateStars()
	{
		if (displayingStars && !starsGrown)
		{
			GrowLittleStars();
			starsGrown = true;
		}
		else if (!displayingStars && starsGrown)
		{
			ShrinkLittleStars();
			starsGrown = false;
		}
	}

	/// <summary>
	/// Jump plays the ground burst and AirJump emits 30 aerial particles. Each hands its renderer
	/// to ParticleManager's smoke queue.
	/// </summary>
	public void Jump()
	{
		particles.rocketJumpEmitter.Play();
		ParticleManager.instance.AddToSmokeQueue(rocketJumpRenderer);
	}

	public void AirJump()
	{
		particles.rocketJumpAerial.Emit(30);
		ParticleManager.instance.AddToSmokeQueue(rocketJumpAerialRenderer);
	}

	public void RevealInvisible()
	{
		invisible = 0.5f;
	}

	/// <summary>
	/// Briefly reveals an invisible tank and picks the ground or air trigger. Muzzle smoke plays
	/// unless the tank touches water without floating; 10 sparks are always emitted.
	/// </summary>
	public void Shoot()
	{
		RevealInvisible();
		if (player.ground.grounded)
		{
			anim.SetTrigger("shoot");
		}
		else
		{
			anim.SetTrigger("airshoot");
		}
		if (!player.ground.touchingWater || player.ground.floating)
		{
			smokingGunEmitter.Play();
		}
		sparksEmitter.Emit(10);
	}

	/// <summary>
	/// Creates the champagne object under the cannon at shellSpawn's local position, aligned with
	/// the cannon's up axis, and gives its cork the player's data. StopCork destroys it and
	/// Champagne(vel) fires it.
	/// </summary>
	public void StartCork()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(champagnePrefab);
		gameObject.transform.parent = cannon.transform;
		gameObject.transform.localPosition = shellSpawn.localPosition;
		gameObject.transform.up = cannon.transform.up;
		champagne = gameObject.GetComponent<Champagne>();
		champagne.cork.data = player.data;
	}

	public void StopCork()
	{
		if (champagne != null)
		{
			UnityEngine.Object.Destroy(((Component)champagne).gameObject);
			champagne = null;
		}
	}

	/// <summary>
	/// Replaces mpb with a fresh block holding only the main and team colours, so _HSV and the
	/// other values are gone until set again. The next living Update restores _Rotate, _Invuln and
	/// _MainTex_ST. The secondary colour goes into a separate block for the cannon and secondary
	/// renderers.
	/// </summary>
	public void SetColor(Color main, Color secondary, Color team)
	{
		mpb = new MaterialPropertyBlock();
		mpb.SetColor("_Color", main);
		mpb.SetColor("_TeamColor", team);
		for (int i = 0; i < mainRenderers.Length; i++)
		{
			mainRenderers[i].SetPropertyBlock(mpb);
		}
		MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
		materialPropertyBlock.SetColor("_Color", secondary);
		if (cannonSecondaryRenderer != null)
		{
			cannonSecondaryRenderer.SetPropertyBlock(materialPropertyBlock);
		}
		for (int j = 0; j < secondaryRenderers.Length; j++)
		{
			secondaryRenderers[j].SetPropertyBlock(materialPropertyBlock);
		}
	}

	/// <summary>
	/// Writes the hue only when the captain exists, has a character, and differs from teamCaptain.
	/// The hue comes from this player's own teamHueShift table, indexed by the captain's character
	/// ID.
	/// </summary>
	public void SetTeamColor(int team)
	{
		if (GameManager.instance.teams.GetCaptain(team) != null && GameManager.instance.teams.GetCaptain(team).character != null && teamCaptain != GameManager.instance.teams.GetCaptain(team).character.characterID)
		{
			teamCaptain = GameManager.instance.teams.GetCaptain(team).character.characterID;
			mpb.SetVector("_HSV", player.data.character.teamHueShift[teamCaptain]);
		}
	}

	/// <summary>
	/// Like SetTeamColor but without the cached-captain and character checks, so it writes the hue
	/// whenever a captain exists.
	/// </summary>
	public void SetTeamColorAwake(int team)
	{
		if (GameManager.instance.teams.GetCaptain(team) != null)
		{
			teamCaptain = GameManager.instance.teams.GetCaptain(team).character.characterID;
			mpb.SetVector("_HSV", player.data.character.teamHueShift[teamCaptain]);
		}
	}

	/// <summary>
	/// Restores the player's own hue only when its character ID is below maxCharacters. The ID is
	/// recorded as teamCaptain either way, so a later SetTeamColor for another captain writes
	/// again.
	/// </summary>
	public void RemoveTeamColor()
	{
		if (player.data.character.characterID < GameManager.instance.maxCharacters)
		{
			mpb.SetVector("_HSV", player.data.character.teamHueShift[player.data.character.characterID]);
		}
		teamCaptain = player.data.character.characterID;
	}

	/// <summary>
	/// Ignored while a flash is running; otherwise any previous DryFire handle is stopped and a new
	/// one started.
	/// </summary>
	public void ShootDryFire()
	{
		if (!ammoDryFiring)
		{
			if (dryFire != null)
			{
				StopCoroutine(dryFire);
			}
			dryFire = StartCoroutine(DryFire());
		}
	}

	public void Champagne(Vector2 vel)
	{
		if (champagne != null)
		{
			champagne.champyBurst.Play();
			champagne.champySpray.Play();
			champagne.cork.Activate(vel);
		}
	}

	/// <summary>
	/// Marker i shows when ammo &gt; i: with ammo 2 and four markers, 0 and 1 show and 2 and 3
	/// hide. A marker going from hidden to shown starts GlowReload. That coroutine always tints
	/// ammoMarker at the same index, so ammoMarker2 must not be longer than ammoMarker.
	/// </summary>
	public void UpdateAmmo(int ammo)
	{
		for (int i = 0; i < ammoMarker.Length; i++)
		{
			if (!ammoMarker[i].enabled && ammo > i)
			{
				glowReload = StartCoroutine(GlowReload(i));
			}
			ammoMarker[i].enabled = ammo > i;
		}
		for (int j = 0; j < ammoMarker2.Length; j++)
		{
			if (!ammoMarker2[j].enabled && ammo > j)
			{
				glowReload = StartCoroutine(GlowReload(j));
			}
			ammoMarker2[j].enabled = ammo > j;
		}
	}

	/// <summary>
	/// t climbs at 5 per second, so the glow lasts about 0.2 seconds. Brightness falls linearly
	/// from 4 to 1; at t 0.5 it is 2.5. The last write resets the tint to white.
	/// </summary>
	private IEnumerator GlowReload(int i)
	{
		MaterialPropertyBlock mpb = new MaterialPropertyBlock();
		float t = 0f;
		while (t < 1f)
		{
			t += Time.deltaTime * 5f;
			float brightness = 1f + (1f - t) * 3f;
			mpb.SetColor("_TintColor", new Color(brightness, brightness, brightness, 1f));
			ammoMarker[i].SetPropertyBlock(mpb);
			if (ammoMarker2.Length > i)
			{
				ammoMarker2[i].SetPropertyBlock(mpb);
			}
			yield return null;
		}
		mpb.SetColor("_TintColor", Color.white);
		ammoMarker[i].SetPropertyBlock(mpb);
		if (ammoMarker2.Length > i)
		{
			ammoMarker2[i].SetPropertyBlock(mpb);
		}
	}

	/// <summary>
	/// Shows every marker, then pulses the tint with Sin(t) while t climbs to pi at 10 per second,
	/// about 0.31 seconds. The tint goes from transparent red up to red plus a fifth of white near
	/// t = pi/2, then back. Afterwards all markers are reset to white and hidden, and ammoDryFiring
	/// clears.
	/// </summary>
	private IEnumerator DryFire()
	{
		if (glowReload != null)
		{
			StopCoroutine(glowReload);
		}
		ammoDryFiring = true;
		MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
		materialPropertyBlock.SetColor("_TintColor", Color.white);
		for (int i = 0; i < ammoMarker.Length; i++)
		{
			ammoMarker[i].enabled = true;
		}
		for (int j = 0; j < ammoMarker2.Length; j++)
		{
			ammoMarker2[j].enabled = true;
		}
		float t = 0f;
		while (t < Mathf.PI)
		{
			t += Time.deltaTime * 10f;
			yield return null;
			materialPropertyBlock.SetColor("_TintColor", Color.Lerp(new Color(1f, 0f, 0f, 0f), Color.red + Color.white / 5f, Mathf.Sin(t)));
			for (int i = 0; i < ammoMarker.Length; i++)
			{
				ammoMarker[i].SetPropertyBlock(materialPropertyBlock);
			}
			for (int j = 0; j < ammoMarker2.Length; j++)
			{
				ammoMarker2[j].SetPropertyBlock(materialPropertyBlock);
			}
		}
		materialPropertyBlock.SetColor("_TintColor", Color.white);
		for (int i = 0; i < ammoMarker.Length; i++)
		{
			ammoMarker[i].SetPropertyBlock(materialPropertyBlock);
			ammoMarker[i].enabled = false;
		}
		for (int j = 0; j < ammoMarker2.Length; j++)
		{
			ammoMarker2[j].SetPropertyBlock(materialPropertyBlock);
			ammoMarker2[j].enabled = false;
		}
		ammoDryFiring = false;
	}

	private void Update()
	{
		if (!player.dead)
		{
			base.transform.localPosition = Vector3.Lerp(base.transform.localPosition, viewDefaultPos, Time.deltaTime * 5f);
			UpdateSlideTrail();
			UpdateLightning();
			UpdateCannon();
			UpdatePropertyBlocks();
			// Wheel positions change only on frames where HighFramesTick returns true; treads
			// update every living frame.
			if (player.HighFramesTick())
			{
				UpdateWheels();
			}
			UpdateTreads();
		}
		else
		{
			// A dead tank skips movement, treads and the cannon. Only the death thickness and the
			// rest of the block are pushed, and both prediction lines are hidden.
			mpb.SetFloat("_DeadThicc", deadThiccness);
			UpdatePropertyBlocks();
			predict.enabled = false;
			predict2.enabled = false;
		}
		// Stars and animator speed update whether the player is alive or dead.
		UpdateStars();
		UpdateFrozenAnims();
	}

	private void UpdateFrozenAnims()
	{
		// Frozen pauses both animators by setting their speed to 0.
		if (player.frozen)
		{
			anim.speed = 0f;
			cannonAnim.speed = 0f;
		}
		else
		{
			anim.speed = 1f;
			cannonAnim.speed = 1f;
		}
	}

	/// <summary>
	/// The string form matches the StartCoroutine(string) call in Start; the glow is cleared at
	/// once.
	/// </summary>
	public void StopInvincibility()
	{
		StopCoroutine("SetInvincible");
		invulnIntensity = 0f;
	}

	/// <summary>
	/// Pulses invulnIntensity as |sin(elapsed × invincibleVisualFrequency)| × 0.18. t advances only
	/// while decayInvuln is true, so the pulse runs until that flag is set. It then ends after
	/// invincibleDecayTime seconds, and the intensity drops to 0.
	/// </summary>
	private IEnumerator SetInvincible()
	{
		float t = 0f;
		float initTime = Time.time;
		while (t < 1f)
		{
			if (decayInvuln)
			{
				t += Time.deltaTime / player.settings.invincibleDecayTime;
			}
			invulnIntensity = Mathf.Abs(Mathf.Sin((Time.time - initTime) * player.settings.invincibleVisualFrequency)) * maxInvulnIntensity;
			yield return null;
		}
		invulnIntensity = 0f;
	}

	private void UpdateCannon()
	{
		// When flipped, every Euler angle of the player's cannon is negated before being copied to
		// the view cannon.
		if (player.Flipped())
		{
			cannon.transform.localEulerAngles = -player.cannon.transform.localEulerAngles;
		}
		else
		{
			cannon.transform.localEulerAngles = player.cannon.transform.localEulerAngles;
		}
	}

	private void UpdatePropertyBlocks()
	{
		// _Rotate is the body's z angle plus 45 degrees, in radians, with z negated when flipped.
		// For z 90 unflipped this gives 135 degrees, about 2.356; flipped it gives -45 degrees,
		// about -0.785.
		if (player.Flipped())
		{
			mpb.SetFloat("_Rotate", (0f - base.transform.eulerAngles.z + 45f) * (Mathf.PI / 180f));
		}
		else
		{
			mpb.SetFloat("_Rotate", (base.transform.eulerAngles.z + 45f) * (Mathf.PI / 180f));
		}
		mpb.SetFloat("_Invuln", invulnIntensity);
		// The fade applies only while the invisible mod is active for this player, or the player
		// is flagged cheater and this client is not the golden god.
		if (PlayerData.ModActive(ModManager.Mod.Invisible, player.data) || (player.data.cheater && !NetworkManager.isGoldenGod))
		{
			// While active and alive, opacity drops 1 per second until it passes -1, and the tread
			// renderers are switched off once. Otherwise it climbs back toward 1.
			if (player.active && !player.dead)
			{
				if (invisible > -1f)
				{
					invisible -= Time.deltaTime;
				}
				if (!invisibilityActive)
				{
					StartCoroutine(TurnInvisible());
				}
			}
			else if (invisible < 1f)
			{
				invisible += Time.deltaTime;
			}
			mpb.SetFloat("_Opacity", invisible);
		}
		for (int i = 0; i < mainRenderers.Length; i++)
		{
			mainRenderers[i].SetPropertyBlock(mpb);
		}
		// The cannon renderer reuses mpb with its own rotation, cannon z plus 135 degrees. This
		// overwrites _Rotate after the main renderers have already received theirs.
		if (cannonSecondaryRenderer != null)
		{
			if (player.Flipped())
			{
				mpb.SetFloat("_Rotate", (0f - cannon.transform.eulerAngles.z + 135f) * (Mathf.PI / 180f));
			}
			else
			{
				mpb.SetFloat("_Rotate", (cannon.transform.eulerAngles.z + 135f) * (Mathf.PI / 180f));
			}
			cannonSecondaryRenderer.SetPropertyBlock(mpb);
		}
		// The offset -6 × Time.time scrolls the prediction lines' texture. It is set after the
		// main renderers were written this frame.
		mpb.SetVector("_MainTex_ST", new Vector4(1f, 1f, Time.time * -6f, 0f));
		predict.SetPropertyBlock(mpb);
		predict2.SetPropertyBlock(mpb);
	}

	/// <summary>
	/// Switches off one tread mesh renderer every 0.05 seconds, so six renderers take 0.3 seconds,
	/// then deactivates the whole track object.
	/// </summary>
	private IEnumerator TurnInvisible()
	{
		invisibilityActive = true;
		MeshRenderer[] componentsInChildren = ((Component)megaTracks).GetComponentsInChildren<MeshRenderer>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			if (componentsInChildren[i] != null)
			{
				((Renderer)componentsInChildren[i]).enabled = false;
			}
			yield return new WaitForSeconds(0.05f);
		}
		((Component)megaTracks).gameObject.SetActive(value: false);
	}

	/// <summary>
	/// While not lightninged, an enabled emitter loses 1 of start speed per second and turns off at
	/// 0; from 1.5 this takes 1.5 seconds. Being lightninged holds it at 1.5. The emission rate
	/// always equals player.health, and the particle's world rotation is reset each frame.
	/// </summary>
	private void UpdateLightning()
	{
		if (!player.lightninged)
		{
			if (lightningEmission.enabled)
			{
				lightningMain.startSpeedMultiplier -= Time.deltaTime;
				if (lightningMain.startSpeedMultiplier <= 0f)
				{
					lightningEmission.enabled = false;
				}
			}
		}
		else
		{
			lightningMain.startSpeedMultiplier = 1.5f;
			particles.lightningParticle.transform.up = Vector3.up;
			lightningEmission.enabled = true;
		}
		lightningEmission.rateOverTime = player.health;
		particles.lightningParticle.transform.rotation = Quaternion.identity;
	}

	private void UpdateSlideTrail()
	{
		// Sliding means grounded and not sticky. Trail length eases toward 0.85 × invisible, so a
		// fading tank loses its trail too; otherwise it eases toward -0.1.
		bool slidingOnGround = player.IsGrounded() && !player.IsSticky();
		if (slidingOnGround)
		{
			slideTrail.time = Mathf.Lerp(slideTrail.time, 0.85f * invisible, Time.deltaTime * 3f);
		}
		else
		{
			slideTrail.time = Mathf.Lerp(slideTrail.time, -0.1f, Time.deltaTime * 2f);
		}
		Vector2 velocity = player.GetVelocity();
		if (slidingOnGround)
		{
			slideMPB.SetFloat("_Scroll", velocity.magnitude);
			slideTrail.SetPropertyBlock(slideMPB);
			// Sparks come from the left emitter when velocity points along the tank's right axis,
			// otherwise from the right. The count is the curve value at speed × deltaTime × 5,
			// truncated to an int.
			if (Vector2.Dot(player.transform.right, velocity.normalized) > 0f)
			{
				particles.slideSparksLeft.Emit((int)particles.slideSparksCurve.Evaluate(velocity.magnitude * Time.deltaTime * 5f));
			}
			else
			{
				particles.slideSparksRight.Emit((int)particles.slideSparksCurve.Evaluate(velocity.magnitude * Time.deltaTime * 5f));
			}
		}
	}

	private void UpdateTreads()
	{
		// Treads stop outright for a locally owned inactive player or a frozen one. When not
		// sticky, speed eases toward -2 × |moveX| × trackSpeedMultiplier at half the coefficient
		// rate. Sticky and grounded with horizontal input sets -|moveX × multiplier| at once;
		// without input it eases at the full rate. Sticky and airborne keeps the last speed.
		if ((player.photonView.isMine && !player.active) || player.frozen)
		{
			megaTracks.speed = 0f;
		}
		else if (!player.IsSticky())
		{
			megaTracks.speed = Mathf.Lerp(megaTracks.speed, (0f - Mathf.Abs(player.GetMoveX())) * trackSpeedMultiplier * 2f, Time.deltaTime * trackLerpToZeroCoefficient / 2f);
		}
		else if (player.IsGrounded())
		{
			if (Mathf.Abs(player.data.controls.GetHorizontalAxis()) > 0f)
			{
				megaTracks.speed = 0f - Mathf.Abs(player.GetMoveX() * trackSpeedMultiplier);
			}
			else
			{
				megaTracks.speed = Mathf.Lerp(megaTracks.speed, (0f - Mathf.Abs(player.GetMoveX())) * trackSpeedMultiplier, Time.deltaTime * trackLerpToZeroCoefficient);
			}
		}
	}

	/// <summary>
	/// Sticky tanks, and non-sticky tanks in the air, follow the suspension: y = rest y + wheel y +
	/// wheelHeight - suspension × 10. For example, 0 + 1 + 0.5 - 0.05 × 10 gives 1.0. Grounded
	/// non-sticky tanks ease knots and wheels toward a fixed 3 + slippyHeight at dt × 10.
	/// </summary>
	private void UpdateWheels()
	{
		float dt = (player.HIGH_FRAMES_MODE ? player.HighFramesDeltaTime() : Time.deltaTime);
		if (player.IsSticky())
		{
			for (int i = 0; i < wheels.Count; i++)
			{
				if (activeTreads[i] > 0)
				{
					Vector3 knotPos = megaShapeCircle.GetKnotPos(0, activeTreads[i]);
					Vector3 knot = new Vector3(knotPos.x, wheels[i].localPosition.y + treadHeight - player.suspensionHeights[i] * 10f, 0f);
					// Knot tangents stay horizontal, treadInVecOutVec to either side, so the tread
					// curve flattens through each knot.
					megaShapeCircle.SetKnot(0, activeTreads[i], knot, knot - Vector3.right * treadInVecOutVec, knot + Vector3.right * treadInVecOutVec);
				}
				if (activeWheels[i] != null)
				{
					float y = activeWheelInitPos[i].y + wheels[i].localPosition.y + wheelHeight - player.suspensionHeights[i] * 10f;
					activeWheels[i].localPosition = new Vector3(activeWheels[i].localPosition.x, y, activeWheels[i].localPosition.z);
				}
			}
		}
		else if (player.IsGrounded())
		{
			for (int j = 0; j < wheels.Count; j++)
			{
				if (activeTreads[j] > 0)
				{
					Vector3 knotPos = megaShapeCircle.GetKnotPos(0, activeTreads[j]);
					Vector3 knot = new Vector3(knotPos.x, Mathf.Lerp(knotPos.y, 3f + slippyHeight, dt * 10f), 0f);
					megaShapeCircle.SetKnot(0, activeTreads[j], knot, knot - Vector3.right * treadInVecOutVec, knot + Vector3.right * treadInVecOutVec);
				}
				if (activeWheels[j] != null)
				{
					float wheelY = activeWheelInitPos[j].y + 3f + wheelHeight + slippyHeight;
					Vector3 localPosition = activeWheels[j].localPosition;
					wheelY = Mathf.Lerp(localPosition.y, wheelY, dt * 10f);
					activeWheels[j].localPosition = new Vector3(activeWheels[j].localPosition.x, wheelY, activeWheels[j].localPosition.z);
				}
			}
		}
		else
		{
			for (int k = 0; k < wheels.Count; k++)
			{
				if (activeTreads[k] > 0)
				{
					Vector3 knotPos = megaShapeCircle.GetKnotPos(0, activeTreads[k]);
					Vector3 knot = new Vector3(knotPos.x, wheels[k].localPosition.y + treadHeight - player.suspensionHeights[k] * 10f, 0f);
					megaShapeCircle.SetKnot(0, activeTreads[k], knot, knot - Vector3.right * treadInVecOutVec, knot + Vector3.right * treadInVecOutVec);
				}
				if (activeWheels[k] != null)
				{
					float y = activeWheelInitPos[k].y + wheels[k].localPosition.y + wheelHeight - player.suspensionHeights[k] * 10f;
					activeWheels[k].localPosition = new Vector3(activeWheels[k].localPosition.x, y, activeWheels[k].localPosition.z);
				}
			}
		}
		if (activeAxles.Length <= 0)
		{
			return;
		}
		// Each axle sits axleHeight above its wheel, so a slot with an axle needs a wheel in the
		// same slot.
		for (int l = 0; l < wheels.Count; l++)
		{
			if (activeAxles[l] != null)
			{
				activeAxles[l].transform.localPosition = activeWheels[l].transform.localPosition + Vector3.up * axleHeight;
			}
		}
	}

	/// <summary>
	/// The one-shot sound is the gold or the normal glomp, played at the normalised player
	/// position.
	/// </summary>
	public void GlompFX(Vector3 groundNormal, float lastVelocity)
	{
		anim.SetTrigger("glomp");
		if (player.data.isGoldWagner)
		{
			FMODUnity.RuntimeManager.PlayOneShot("event:/Glomp_Gold", MusicManager.instance.normalizeSoundPosition(player.transform.position));
		}
		else
		{
			FMODUnity.RuntimeManager.PlayOneShot("event:/Glomp", MusicManager.instance.normalizeSoundPosition(player.transform.position));
		}
		// The effect faces halfway between the tank's up axis and that axis reflected off the
		// ground and turned 180 degrees about the tank's right axis. It is then spun randomly
		// about its own axis.
		particles.airGlomp.transform.forward = Vector3.Lerp(base.transform.up, Quaternion.AngleAxis(180f, base.transform.right) * Vector3.Reflect(base.transform.up, groundNormal), 0.5f);
		particles.airGlomp.transform.Rotate(0f, 0f, GameManager.instance.RandomFloat() * 360f, Space.Self);
		StopCoroutine(AirGlompCurve());
		StartCoroutine(AirGlompCurve());
	}

	/// <summary>
	/// Over about one second, tiling stays 4 × 0.5 with a random x offset up to 5. The y offset
	/// moves from 1.5 toward 0.97 along airGlompCurve, and the final write pins it at 0.97.
	/// </summary>
	private IEnumerator AirGlompCurve()
	{
		MaterialPropertyBlock ampb = new MaterialPropertyBlock();
		float t = 0f;
		float xOffset = GameManager.instance.RandomFloat() * 5f;
		while (t < 1f)
		{
			t += Time.deltaTime;
			ampb.SetVector("_MainTex_ST", new Vector4(4f, 0.5f, xOffset, Mathf.Lerp(1.5f, 0.97f, particles.airGlompCurve.Evaluate(t))));
			particles.airGlomp.SetPropertyBlock(ampb);
			yield return null;
		}
		ampb.SetVector("_MainTex_ST", new Vector4(4f, 0.5f, xOffset, Mathf.Lerp(1.5f, 0.97f, 1f)));
		particles.airGlomp.SetPropertyBlock(ampb);
	}

	public void spawnSuperSpin(bool counterClockwise)
	{
		if (counterClockwise)
		{
			particles.superSpinCounterClockwise.Emit(10);
		}
		else
		{
			particles.superSpinClockwise.Emit(10);
		}
	}

	public void spawnSuperPivot(bool counterClockwise)
	{
		if (counterClockwise)
		{
			particles.superPivotCounterClockwise.Play();
		}
		else
		{
			particles.superPivotClockwise.Play();
		}
	}

	public void SpawnAirMeteor()
	{
		StopCoroutine(AirMeteorCurve());
		StartCoroutine(AirMeteorCurve());
	}

	/// <summary>
	/// Same pattern at three times the speed, about a third of a second, with tiling 2 × 0.5 and a
	/// y offset going linearly from 1.66 to 0.97.
	/// </summary>
	private IEnumerator AirMeteorCurve()
	{
		MaterialPropertyBlock ampb = new MaterialPropertyBlock();
		float t = 0f;
		float airMeteorSpeed = 3f;
		float xOffset = GameManager.instance.RandomFloat() * 5f;
		while (t < 1f)
		{
			t += Time.deltaTime * airMeteorSpeed;
			ampb.SetVector("_MainTex_ST", new Vector4(2f, 0.5f, xOffset, Mathf.Lerp(1.66f, 0.97f, t)));
			particles.airMeteor.SetPropertyBlock(ampb);
			yield return null;
		}
		ampb.SetVector("_MainTex_ST", new Vector4(2f, 0.5f, xOffset, Mathf.Lerp(1.66f, 0.97f, 1f)));
		particles.airMeteor.SetPropertyBlock(ampb);
	}

	/// <summary>
	/// 0 mutes all three slide emitters, 1 keeps grass only at 1.2 per distance, 2 water only at 30
	/// per second, and 3 snow only at 2 per distance. Any other value is stored but leaves the
	/// multipliers as they were.
	/// </summary>
	public void SetEmitters(byte x)
	{
		particleSetting = x;
		ParticleSystem.EmissionModule emission = particles.slideGrassEmitter.emission;
		ParticleSystem.EmissionModule emission2 = particles.slideSnowEmitter.emission;
		ParticleSystem.EmissionModule emission3 = particles.slideWaterEmitter.emission;
		switch (x)
		{
		case 0:
			emission.rateOverDistanceMultiplier = 0f;
			emission2.rateOverDistanceMultiplier = 0f;
			emission3.rateOverTimeMultiplier = 0f;
			break;
		case 1:
			emission.rateOverDistanceMultiplier = 1.2f;
			emission2.rateOverDistanceMultiplier = 0f;
			emission3.rateOverTimeMultiplier = 0f;
			break;
		case 2:
			emission3.rateOverTimeMultiplier = 30f;
			emission2.rateOverDistanceMultiplier = 0f;
			emission.rateOverDistanceMultiplier = 0f;
			break;
		case 3:
			emission3.rateOverTimeMultiplier = 0f;
			emission2.rateOverDistanceMultiplier = 2f;
			emission.rateOverDistanceMultiplier = 0f;
			break;
		}
	}

	public void UpdateEmitters()
	{
		SetEmitters(particleSetting);
	}

	/// <summary>
	/// Spawns the gibs 0.35 seconds later through Invoke by method name.
	/// </summary>
	public void Gib()
	{
		Invoke("DelayGib", 0.35f);
	}

	private void DelayGib()
	{
		// The material is set on the particles.gibs source renderer before cloning, so the copy
		// carries this player's gib material. The clone is destroyed after 3 seconds.
		particles.gibs.GetComponent<ParticleSystemRenderer>().material = player.data.GetGibMaterial();
		GameObject gameObject = UnityEngine.Object.Instantiate(particles.gibs, base.transform.position, Quaternion.identity);
		UnityEngine.Object.Destroy(gameObject, 3f);
	}

	private void HideView()
	{
		base.gameObject.SetActive(value: false);
	}
}
