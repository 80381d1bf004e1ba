/*
 * Drives one fired shell from spawn to removal, over the network through Photon RPCs. Each physics
 * step it sets gravity and drag from the active mods and water state, and it can home in on a
 * target or curve sideways. Collision and trigger callbacks route each hit to one of several
 * outcomes: kill a player, deflect off a meteoring player, fizzle on a lightning ball, bounce,
 * stick, skip on water, clash with another shell or explode. Explosions go through Explode, then
 * ExplodePrivate, then Delete, then DeletePrivate, then a delayed DestroySelf. The dead flag and
 * currentStatus stop a shell from exploding or clashing twice. ModActive resolves every mod check
 * against the owner's personal mods first, so ActivateMods must copy those lists before the
 * owner's mods take effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using FMOD.Studio;

public class ShellScript : Photon.MonoBehaviour
{
    /// <summary>
    /// Fetched in Awake but destroyed when the shell sticks, so later code checks it before use.
    /// </summary>
    [HideInInspector]
    public Rigidbody2D rb;
    /// <summary>
    /// Owning player's data; it may be null, and most owner-specific paths test it first.
    /// </summary>
    public PlayerData daddy;
    public SpriteRenderer sprite;
    public GameObject outline;
    public GameObject normalShadow;
    public GameObject dash;
    public GameObject pop;
    public GameObject fire;
    public GameObject[] defaultExplosions;
    public GameObject[] bigExplosions;
    /// <summary>
    /// Explosion prefabs indexed by explode type: 0 for a normal hit, 1 for a clash. Chosen in
    /// ActivateMods; both explode paths fall back to defaultExplosions if it is still null.
    /// </summary>
    private GameObject[] explosions;
    public ParticleSystem smokeParticle;
    private ParticleSystemRenderer smokeParticleRenderer;
    private MaterialPropertyBlock smokeMPB;
    /// <summary>
    /// Drag and gravity scale used while submerged in water.
    /// </summary>
    public float waterDrag;
    public float waterGrav;
    public float defaultGrav;
    /// <summary>
    /// In degrees from horizontal; a water hit within this angle of either horizontal direction can
    /// skip.
    /// </summary>
    public float maxSkipAngle;
    public float minSkipSpeed;
    /// <summary>
    /// Seconds after a bounce during which another bounce does not use up a bounce count.
    /// </summary>
    public float bounceCooldown;
    public float impactShake;
    public int bigColliderFrames;
    /// <summary>
    /// Physics steps before the shell may hit its own owner (see MakeDeadlyTimer).
    /// </summary>
    public int deadlyFrames;
    /// <summary>
    /// Time.fixedTime of the latest bounce, compared against bounceCooldown.
    /// </summary>
    private float lastBounced;
    /// <summary>
    /// Remaining bounces; a terrain hit with this at or below zero explodes instead of bouncing.
    /// </summary>
    private int bounces;
    [HideInInspector]
    public int fixedFramesLived;
    /// <summary>
    /// Set by MakeDeadly, after deadlyFrames steps or the first bounce; until then the owner cannot
    /// be hit.
    /// </summary>
    private bool deadlyToSelf = false;
    /// <summary>
    /// Set once the shell has stuck; it freezes lastVel and blocks further sticking or clashing on
    /// contact.
    /// </summary>
    private bool stuck = false;
    [HideInInspector]
    public bool jumpShot;
    [HideInInspector]
    public Color color;
    public LayerMask explodeLayer;
    public LayerMask shadowLayer;

    [HideInInspector]
    public float shellID;

    [HideInInspector]
    public float timeSpawned;

    /// <summary>
    /// Owner's player number; HomeIn skips this player when looking for a target.
    /// </summary>
    private int parentNum = 1;
    /// <summary>
    /// Owner's team ID, or 2 when there is no owner or character. It is passed into clash effects
    /// and explosions.
    /// </summary>
    public int parentChar = 2;
    [HideInInspector]
    public bool correctAngle = true;

    /// <summary>
    /// Copies of the owner's mod lists, filled in ActivateMods and read by ModActive.
    /// </summary>
    protected List<ModObject> parentMods = new List<ModObject>();
    protected List<ModObject> parentMods_negative = new List<ModObject>();

    /// <summary>
    /// Even when deadlyToSelf is set, the shell must have lived more than this many physics steps
    /// before a player hit counts through that rule.
    /// </summary>
    private int framesLivedToKillYourself = 5;
    public float dankWait = 0.1f;
    /// <summary>
    /// Counts down each frame; once at or below zero, shells from the same owner may clash with
    /// this one.
    /// </summary>
    private float dontClashWithSelfTime = 0.4f;

    public const string grass = "Grass";
    /// <summary>
    /// Set while inside a water trigger; it switches FixedUpdate to water drag and gravity.
    /// </summary>
    private bool submerged;


    [HideInInspector]
    public bool dead = false;

    private EventInstance skipInstance;
    private ParameterInstance skipPitch;
    /// <summary>
    /// Pitch passed to the skip sound; it rises by 0.5 with each skip, so consecutive skips sound
    /// higher.
    /// </summary>
    private float skipPitchSlug;

    public CircleCollider2D physicalCollider;
    public Collider2D bigCollider;
    private Collider2D playerCollider;

    /// <summary>
    /// prevPos and dist track the total path length travelled; a kill at 35 or more units counts as
    /// a long shot.
    /// </summary>
    private Vector3 prevPos;
    private float dist;

    private ShellSync sync;
    public PlayerOptions settings;

    public GameObject lobber;
    /// <summary>
    /// Velocity recorded each FixedUpdate so that Bounce reflects the incoming velocity rather than
    /// the one left after the contact was resolved.
    /// </summary>
    private Vector3 lastVel;

    [HideInInspector]
    public ShellStatus currentStatus;

    public GameObject stickyLobber;

    /// <summary>
    /// Cleared every physics step; it stops the same player being processed twice by collision
    /// callbacks within one step.
    /// </summary>
    private Player lastCollidedPlayer;

    [HideInInspector]
    public ShellScript sister;

    [HideInInspector]
    public bool skipped;

    [HideInInspector]
    public bool fakeExplode;

    [HideInInspector]
    public bool charged;

    public AnimationCurve curveCurve;

    [HideInInspector]
    public int curvature = 0;

    public int curveStrength = 1;

    public float curveSeconds = 1f;

    public ParticleSystem curveParticle;

    public int curveDelayFrames;

    [HideInInspector]
    public int playersKilled = 0;


    public AnimationCurve lobberPulseCurve;

    public float maxSisterDistance;

    public enum ShellStatus
    {
        Living,
        Exploded,
        Clashed,
        Deleted
    }

    public float extrapolateMassMultiplier = 4;
    /// <summary>
    /// Awake records spawn time and position and draws the tiebreak ID before Start or any
    /// collision can use them.
    /// </summary>
    void Awake()
    {
        timeSpawned = Time.time;
        prevPos = transform.position;
        shellID = GameManager.instance.RandomFloat();
        rb = GetComponent<Rigidbody2D>();
        sync = GetComponent<ShellSync>();
    }

    void OnEnable()
    {
        // OnEnable and OnDisable keep the shell registered in GameManager.shellList only while it
        // is enabled.
        GameManager.instance.shellList.Add(this);
    }
    void OnDisable()
    {
        if (GameManager.instance.shellList.Contains(this))
        {
            GameManager.instance.shellList.Remove(this);
        }
    }
    void OnDestroy()
    {
        // The owning client clears buffered RPCs for this view, and for group 1, so players who
        // join later do not replay them.
        if (NetworkManager.Online() && photonView.isMine)
        {
            PhotonNetwork.RemoveRPCs(photonView);
            PhotonNetwork.RemoveRPCsInGroup(1);
        }
    }
    // Use this for initialization
    void Start()
    {
        // The smoke only plays while it is still parented to the shell; DeletePrivate detaches it.
        if (smokeParticle.transform.parent != null)
        {
            smokeParticle.Play();
        }
        StartCoroutine(MakeDeadlyTimer());
        if (daddy != null)
        {
            color = daddy.GetColor();
            parentNum = daddy.playerNum;
            if (daddy.character != null)
            {
                parentChar = daddy.GetTeamID();
            }
            else
            {
                parentChar = 2;
            }



            // Collisions with the owner's own collider are ignored at first and restored by
            // MakeDeadly.
            if (daddy.player != null)
            {
                playerCollider = daddy.player.GetComponent<Collider2D>();
                Physics2D.IgnoreCollision(physicalCollider, playerCollider);
            }
        }


        // Spinning shells start their particle effect and spin sound here; the force itself is
        // applied in FixedUpdate.
        if (curvature != 0 && ModActive(ModManager.Mod.CurveShells))
        {
            curveParticle.Play();
            RuntimeManager.PlayOneShot("event:/Shot_Spin", MusicManager.instance.normalizeSoundPosition(transform.position));
        }

        sprite.color = color;
        // One skip sound instance is created here, reused for every skip and released in
        // DeletePrivate.
        skipInstance = FMODUnity.RuntimeManager.CreateInstance("event:/Bullet_Skip");
        skipInstance.getParameter("pitchScale", out skipPitch);
        fixedFramesLived = 0;

        InitializeSmokeParticle();

        // Copies the owner's mods into this shell; ModActive only sees personal mods after this
        // call.
        ActivateMods();

        if (sister != null)
            IgnoreCollision(sister, true);
    }

    /// <summary>
    /// Toggles collision between every collider in this shell's hierarchy and every collider in the
    /// other shell's hierarchy.
    /// </summary>
    void IgnoreCollision(ShellScript other, bool ignore)
    {
        print("ignoring collision.");
        Collider2D[] otherColliders = other.GetComponentsInChildren<Collider2D>();
        foreach (Collider2D myCollider in GetComponentsInChildren<Collider2D>())
        {
            foreach (Collider2D otherCollider in otherColliders)
            {
                Physics2D.IgnoreCollision(myCollider, otherCollider, ignore);
            }
        }

    }


    /// <summary>
    /// Pulses the chosen lobber sprite forever: each frame the curve value (0 to 1) lerps its scale
    /// from 1x to 1.5x and its colour toward white. It only ends when the shell is destroyed.
    /// </summary>
    IEnumerator AnimateLobber(bool sticky = false)
    {
        if (sticky)
        {
            var size = stickyLobber.transform.localScale;
            var r = stickyLobber.GetComponent<SpriteRenderer>();
            var c = r.color;
            float t = 0;

            while (true)
            {
                t += Time.deltaTime;

                float l = lobberPulseCurve.Evaluate(t);

                stickyLobber.transform.localScale = Vector3.Lerp(size, size * 1.5f, l);
                r.color = Color.Lerp(c, Color.white, l);
                yield return null;
            }
        }
        else
        {
            var size = lobber.transform.localScale;
            var r = lobber.GetComponent<SpriteRenderer>();
            var c = r.color;
            float t = 0;

            while (true)
            {
                t += Time.deltaTime;

                float l = lobberPulseCurve.Evaluate(t);

                lobber.transform.localScale = Vector3.Lerp(size, size * 1.5f, l);
                r.color = Color.Lerp(c, Color.white, l);
                yield return null;
            }
        }
    }

    void UpdateSister()
    {
        // Once the sister drifts past maxSisterDistance, collisions are restored and the link is
        // dropped.
        if (sister && Vector3.Distance(transform.position, sister.transform.position) > maxSisterDistance)
        {
            IgnoreCollision(sister, false);
            sister = null;
        }
    }

    /// <summary>
    /// With PhantomShells the physical collider is off, so the shell passes through terrain. The
    /// shadow shows only while the big collider overlaps the explode layer.
    /// </summary>
    void UpdateShadow()
    {
        if (!dead)
        {
            bool phantom = ModActive(ModManager.Mod.PhantomShells);
            normalShadow.SetActive(phantom && bigCollider.IsTouchingLayers(explodeLayer));
            physicalCollider.enabled = !phantom && !dead;
        }
    }

    void InitializeSmokeParticle()
    {
        smokeParticleRenderer = smokeParticle.GetComponent<ParticleSystemRenderer>();
        ParticleManager.instance.AddToSmokeQueue(smokeParticleRenderer);
    }

    void Update()
    {
        // The self-clash timer and path length are updated every frame, before the shell is turned
        // to face its velocity.
        dontClashWithSelfTime -= Time.deltaTime;
        dist += Vector3.Distance(transform.position, prevPos);
        Debug.DrawLine(transform.position, prevPos, Color.red, 5f);
        prevPos = transform.position;

        if (correctAngle && rb)
        {
            if (rb.velocity.magnitude > 0)
            {
                CorrectAngle();
            }
        }

        TestMultiKill();
        DistanceFailSafe();
        UpdateShadow();
        UpdateSister();
    }

    void DistanceFailSafe()//should never happen but a failsafe incase a shell spawns somewhere without deleting itself
    {
        // Deletes any live shell farther than 200 units from the camera.
        if (!dead && Vector3.Distance(transform.position, CameraController.GetCamera().transform.position) > 200)
        {
            Debug.Log("SHELL FAILSAFE");
            Delete();
        }
    }

    void TestMultiKill()
    {
        if (playersKilled >= 2)
        {
            AchievementManager.instance.TriggerAchievement("Economical", 1);
            playersKilled = -999;
        }
    }

    public bool SpookyFloating()
    {
        // True for the first settings.spookyShellTime seconds after spawn when SpookyShells is
        // active.
        return ModActive(ModManager.Mod.SpookyShells) && Time.time - timeSpawned < settings.spookyShellTime;
    }

    void FixedUpdate()
    {
        // Reset here so each physics step gets fresh player-hit handling in the collision
        // callbacks.
        lastCollidedPlayer = null;
        fixedFramesLived++;
        if (!rb)
        {
            return;
        }


        // Priority of the movement modes: spooky float (no gravity), then water, then lobber
        // settings, then default gravity with no drag.
        if (SpookyFloating())
        {
            rb.gravityScale = 0;
            rb.drag = settings.spookyShellDrag;
        }
        else if (submerged)
        {
            rb.drag = waterDrag;
            rb.gravityScale = waterGrav;

        }
        else if (ModActive(ModManager.Mod.Lobbers))
        {
            rb.gravityScale = settings.lobberGravity;
            rb.drag = settings.lobberDrag;
        }
        else
        {
            rb.drag = 0;
            rb.gravityScale = defaultGrav;
        }

        if (ModActive(ModManager.Mod.HomingShells))
        {
            HomeIn();
        }

        // Not updated while stuck, so the last free-flight velocity is kept.
        if (!stuck)
            lastVel = rb.velocity;

        // The force points 90 degrees counterclockwise from the direction of travel, scaled by
        // curvature, curveStrength and the curve evaluated at seconds alive divided by
        // curveSeconds. For example, curvature -1, strength 1 and a curve value of 0.5 push with
        // force 0.5 to the clockwise side.
        if (curvature != 0 && ModActive(ModManager.Mod.CurveShells) && fixedFramesLived > curveDelayFrames)
        {
            rb.AddForce(Quaternion.Euler(0, 0, 90) * (Vector3)rb.velocity.normalized * curvature * curveStrength * curveCurve.Evaluate((fixedFramesLived * Time.fixedDeltaTime) / curveSeconds));
        }
    }

    public bool hasClashableExplosions
    {
        get
        {
            return !ModActive(ModManager.Mod.Lobbers) && !ModActive(ModManager.Mod.StickyShells);
        }
    }

    /// <summary>
    /// Waits bigColliderFrames physics steps and then disables the big collider; it ends at once if
    /// there is none.
    /// </summary>
    IEnumerator DeleteBigCollider()
    {
        if (bigCollider == null)
        {
            yield break;
        }
        for (int i = 0; i < bigColliderFrames; i++)
        {
            yield return new WaitForFixedUpdate();
        }
        bigCollider.enabled = false;
    }

    /// <summary>
    /// Vector2.Angle returns 0 to 180 degrees, so the sign comes from y. For example, velocity (1,
    /// -1) gives 45, which is negated to -45, so the sprite points down and to the right.
    /// </summary>
    public void CorrectAngle(Vector2 velocity)
    {
        if (velocity.magnitude > 0)
        {
            float angle = Vector2.Angle(velocity, Vector2.right);
            if (velocity.y < 0)
            {
                angle = -angle;
            }
            transform.eulerAngles = new Vector3(0, 0, angle);
        }
    }
    public void CorrectAngle()
    {
        if (rb)
            CorrectAngle(rb.velocity);
    }

    /// <summary>
    /// Spawns a cloud every dankWait seconds, and waits an extra second whenever the shell is
    /// slower than 5 units per second.
    /// </summary>
    IEnumerator DankSmoke()
    {
        while (true)
        {
            ParticleManager.instance.spawnDank(transform.position - Vector3.forward * 10);
            yield return new WaitForSeconds(dankWait);
            if (rb.velocity.magnitude < 5)
            {
                yield return new WaitForSeconds(1f);
            }
        }
    }

    void KillPlayer(Player player)
    {
        // This achievement check runs before the dead and alive checks below.
        if (daddy && player.data == daddy && ModActive(ModManager.Mod.NoBounces) && !ModActive(ModManager.Mod.SpookyShells) && LobbyManager.instance != null)
        {
            AchievementManager.instance.TriggerAchievement("Centrifugal Flex", 1, daddy);
        }
        if (!dead && !player.dead && player.data)
        {
            // No kill and no explosion happen while the shell is touching a shell layer.
            if (!TouchingShell())//shells should not destroy each other except when they clash
            {
                // Hitting the owner kills them only with the Suicides mod and outside the
                // tutorial; the shell still explodes afterwards.
                if (player.data == daddy)
                {
                    if (ModActive(ModManager.Mod.Suicides) && !GameManager.IsInTutorial())
                    {
                        player.Die(Player.ReasonForDeath.Suicide, daddy.playerNum, false, false, 0f, false, gameObject.GetInstanceID());
                        Debug.Log("Shell suicide!");
                    }
                }
                else if (daddy && daddy.CanKill(player.data))
                {
                    if (daddy.player)
                    {
                        daddy.player.KillRumble();
                    }
                    if (jumpShot && !player.ground.grounded)
                    {
                        daddy.stats[PlayerData.Stat.airShots]++;
                    }
                    // Die returns whether the kill counted; only a counted kill adds to
                    // playersKilled and records this shell as the killer.
                    bool valid = player.Die(Player.ReasonForDeath.Shot, daddy.playerNum, false, false, 0f, false, gameObject.GetInstanceID());
                    if (valid)
                    {
                        playersKilled++;
                        daddy.killedByShellID = gameObject.GetInstanceID();
                    }
                    else
                    {
                        if (GameManager.instance.PlayingInArena())
                        {
                            // An invincible player in the arena takes a hit reaction, and the
                            // shell is deleted without exploding.
                            if (player.invincible)
                            {
                                player.InvincibleHit(daddy.GetTeamID(), transform.position);
                                Delete(true);
                                return;
                            }
                        }
                    }

                    if (dist >= 35)
                    {
                        daddy.stats[PlayerData.Stat.longShots]++;
                    }
                    if (charged)
                    {
                        daddy.stats[PlayerData.Stat.chargeKills]++;
                    }
                }
                // Every branch that reaches here ends with an impact sound and a normal explosion.
                CheckSkipAchievement();
                RuntimeManager.PlayOneShot("event:/Impact_Tank", MusicManager.instance.normalizeSoundPosition(transform.position));
                Explode(0, Vector3.zero);
            }
        }
    }
    void CheckSkipAchievement()
    {
        if (skipped && daddy && daddy.mine)
        {
            AchievementManager.instance.TriggerAchievement("Greazy Pete", 1, daddy);
        }
    }
    /// <summary>
    /// A meteoring player deflects the shell: the player handles the hit on all clients when
    /// online, and the shell is deleted without exploding.
    /// </summary>
    void Meteor(Player p, int player, Vector3 point)
    {
        if (!dead)
        {
            if (NetworkManager.Online())
            {
                p.photonView.RPC("MeteorHit", PhotonTargets.All, player, point);
            }
            else
            {
                p.MeteorHit(player, point);
            }
            Delete(true);
        }
    }

    public bool isLobber
    {
        get
        {
            return ModActive(ModManager.Mod.StickyShells) || ModActive(ModManager.Mod.Lobbers);
        }
    }
    /// <summary>
    /// Sticks to the hit object: the shell is parented while keeping its world position, stops
    /// colliding with that object and loses its rigidbody, so physics no longer moves it. Its fuse
    /// calls the parameterless Explode after stickyFuseTime.
    /// </summary>
    void Stick(Collision2D coll)
    {
        transform.SetParent(coll.transform, true);
        foreach (var c in coll.gameObject.GetComponentsInChildren<Collider2D>())
        {
            Physics2D.IgnoreCollision(physicalCollider, c);
        }
        ParticleManager.instance.spawnBumpSpark(coll.contacts[0].point, 20f);
        RuntimeManager.PlayOneShot("event:/Cork_Bounce", MusicManager.instance.normalizeSoundPosition(transform.position));
        Destroy(rb);
        StartCoroutine(AnimateLobber(true));
        Invoke("Explode", settings.stickyFuseTime);
        stuck = true;
        IExplodable exp = coll.collider.GetComponent(typeof(IExplodable)) as IExplodable;
        if (exp != null)
        {
            // Uses daddy.playerNum without a null check.
            exp.Trigger(ExplosionScript.ExplosionType.DirectHit, daddy.playerNum);
        }
    }

    void OnCollisionEnter2D(Collision2D coll)
    {

        Player p = coll.gameObject.GetComponent<Player>();
        if (ModActive(ModManager.Mod.StickyShells))
        {
            // Sticky shells ignore the owner until deadlyToSelf; hits on the owner fall through to
            // the normal handling below.
            if (!daddy || !daddy.player || coll.gameObject != daddy.player.gameObject || deadlyToSelf)
            {
                bool meteorBlocked = false;
                if (p && p.meteoring)
                {
                    // The dot product is high when the shell is on the opposite side of the player
                    // from its up direction. For example, a shell one unit straight below (along
                    // -up) gives the vector 2*up and a dot of 1, so a meteoring player blocks it
                    // when meteorDot is at most 1.
                    float dot = Vector3.Dot(p.transform.up, (p.transform.position + p.transform.up - transform.position).normalized);
                    meteorBlocked = dot >= p.settings.meteorDot;
                }
                if (!meteorBlocked)
                {
                    ShellScript s = null;
                    s = coll.collider.GetComponentInParent<ShellScript>();

                    // Two free sticky shells clash, and each runs its own priority check;
                    // otherwise the shell sticks to whatever it hit.
                    if (!stuck && s && !s.stuck)
                    {
                        ClashTrigger(s);
                        s.ClashTrigger(this);
                    }
                    else if (!stuck)
                    {
                        Stick(coll);
                    }
                    return;
                }
            }
        }
        LightningBall lb = coll.gameObject.GetComponent<LightningBall>();
        if (lb != null && lb.CanFizzleShell(this))
        {
            lb.FizzleShell(this, coll.contacts[0].point, coll.contacts[0].normal);
            Delete();
            return;
        }

        // A frozen player skips this branch and is tested like terrain below.
        if (p && !p.frozen)
        {
            if (!dead)
            {

                // A hit counts on a player who is neither the owner nor the player already handled
                // this step, or on anyone once the shell is deadly to self and older than
                // framesLivedToKillYourself.
                if ((p != lastCollidedPlayer && p.data != daddy) || (deadlyToSelf && fixedFramesLived > framesLivedToKillYourself))
                {

                    if (!p.meteoring || Vector3.Dot(p.transform.up, (p.transform.position + p.transform.up - transform.position).normalized) < p.settings.meteorDot)
                    {
                        KillPlayer(p);
                    }
                    else
                    {
                        Meteor(p, daddy.playerNum, coll.contacts[0].point);
                    }
                    lastCollidedPlayer = p;
                }

            }
        }
        else if (explodeLayer == (explodeLayer | (1 << coll.gameObject.layer)) || coll.gameObject.GetComponent<IceBlock>())
        {
            IExplodable exp = coll.collider.GetComponent(typeof(IExplodable)) as IExplodable;
            if (exp != null)//check against disolve script etc.
            {
                exp.Trigger(ExplosionScript.ExplosionType.DirectHit, daddy.playerNum);
            }

            if (bounces <= 0 && !dead)
            {
                // Grass outside the Tankorage zone explodes with its surface normal and a grass
                // burst; any other surface explodes with no normal.
                if (coll.gameObject.CompareTag(grass) && GameManager.currentPlaylist != null && !GameManager.currentPlaylist.GetCurrentLevel().IsInZone(Map.Zone.Tankorage))
                {
                    ParticleManager.instance.spawnGrassExplosion(transform.position, coll.contacts[0].normal);
                    Explode(0, coll.contacts[0].normal);
                }
                else
                {
                    Explode(0, Vector3.zero);
                }
            }

            else
            {
                if (ModActive(ModManager.Mod.Lobbers))
                {
                    Vector2 cv = coll.relativeVelocity;
                    // Lobber bounce effects only play when the impact speed is at least 5. Volume
                    // is 0.3 plus speed over 40, so a speed of 20 gives 0.8.
                    if (cv.magnitude >= 5)
                    {
                        ParticleManager.instance.spawnBumpSpark(coll.contacts[0].point, 20f);
                        FMOD.Studio.EventInstance bnc = FMODUnity.RuntimeManager.CreateInstance("event:/Lobber_Bounce");
                        FMOD.Studio.ParameterInstance volume;
                        bnc.getParameter("masterVol", out volume);
                        volume.setValue(0.3f + coll.relativeVelocity.magnitude / 40);
                        bnc.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
                        bnc.start();
                        bnc.release();
                    }
                }
                else
                {
                    ParticleManager.instance.spawnBumpSpark(coll.contacts[0].point, 20f);
                    RuntimeManager.PlayOneShot("event:/Tank_Bounce", MusicManager.instance.normalizeSoundPosition(transform.position));
                }
                Bounce(coll.contacts[0].normal);
            }


        }
        else
        {
            ShellScript s = coll.gameObject.GetComponent<ShellScript>();
            if (s)
            {
                // Lobbers bounce off other shells. A normal shell always wins against a
                // lobber-type shell and deletes it on every client; otherwise the clash rules
                // decide.
                if (ModActive(ModManager.Mod.Lobbers))
                {
                    Bounce(coll.contacts[0].normal);
                }
                else if (!isLobber && s.isLobber)
                {
                    ClashTrigger(s, true);
                    s.Delete(true);
                }
                else if (CanClashWith(s))
                {
                    ClashTrigger(s);
                }
            }
        }
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        // Sticky shells ignore every trigger, water included.
        if (ModActive(ModManager.Mod.StickyShells))
        {
            return;
        }
        if (coll.gameObject.tag == "Player")
        {

            Player p = coll.gameObject.GetComponent<Player>();
            if (!dead)
            {

                if ((p != lastCollidedPlayer && p.data != daddy) || (deadlyToSelf && fixedFramesLived > framesLivedToKillYourself))
                {

                    // Online, only the client that owns the hit player's view applies the kill or
                    // the deflection; the others show a harmless fake explosion.
                    if (!NetworkManager.Online() || coll.GetComponent<PhotonView>().isMine)
                        if (!p.meteoring || Vector3.Dot(p.transform.up, (p.transform.position + p.transform.up - transform.position).normalized) < p.settings.meteorDot)
                        {
                            KillPlayer(p);
                        }
                        else
                        {
                            Meteor(p, daddy.playerNum, transform.position);
                            lastCollidedPlayer = p;
                        }
                    else
                    {
                        ExplodeFake();
                    }

                }

            }
        }
        else if (coll.gameObject.tag == "Water" && fixedFramesLived > 1)
        {
            //skipping
            if (!rb)
            {
                return;
            }
            // Vector2.Angle against right gives 0 to 180 degrees, so the test accepts velocities
            // near horizontal in either direction. For example, with maxSkipAngle 30, an angle of
            // 160 is at least 150 and skips.
            float angle = Vector2.Angle(rb.velocity, Vector2.right);
            Vector2 velocity = rb.velocity;
            if (velocity.magnitude >= minSkipSpeed && (angle <= maxSkipAngle || angle >= 180 - maxSkipAngle))
            {
                if (NetworkManager.Online())
                {
                    sync.StopAllCoroutines();//Stop any position extrapolation vestigial lerping from before the bullet entered the water because we want a definitely not lagged position.
                }
                Debug.Log("SKIP!");
                //the lower |angle| below 90 is, the more significant the y component of velocity should be to reflect
                rb.velocity = new Vector2(rb.velocity.x, -rb.velocity.y * 1.4f) * 0.9f;
                skipped = true;
                skipPitch.setValue(skipPitchSlug);
                skipInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
                skipInstance.start();
                skipPitchSlug += 0.5f;
                ParticleManager.instance.spawnSkipSplash(transform.position);
            }
            else
            {
                // Too slow or too steep: the shell sinks, and FixedUpdate switches to water drag
                // and gravity.
                submerged = true;
                RuntimeManager.PlayOneShot("event:/Impact_Water", MusicManager.instance.normalizeSoundPosition(transform.position));
                ParticleManager.instance.spawnSkipSplash(transform.position);
            }
        }
        else
        {
            ShellScript s = coll.gameObject.GetComponent<ShellScript>();
            if (s)
            {
                if (!isLobber && s.isLobber)
                {
                    ClashTrigger(s, true);
                    s.Delete(true);
                }
                else if (CanClashWith(s))
                {
                    ClashTrigger(s);
                }
            }

        }
    }

    /// <summary>
    /// Each side of a clash runs this separately, and only the winner explodes. Priority goes to a
    /// forced win, then to the earlier spawn, then, when spawn times are equal, to the higher
    /// re-rolled shellID. The loser is deleted.
    /// </summary>
    void ClashTrigger(ShellScript shell, bool forcePriority = false)
    {
        Debug.Log("Clash!");
        bool iWinTiebreak = false;
        if (forcePriority)
        {
            iWinTiebreak = true;
        }
        else if (timeSpawned < shell.timeSpawned)//whoever spawned first has priority, else TIEBREAK WITHOUT CRYING
        {
            iWinTiebreak = true;
        }
        else if (timeSpawned == shell.timeSpawned)
        {
            // IDs are redrawn until they differ, so two shells with equal spawn times cannot both
            // win.
            while (shellID == shell.shellID)//cannot tie
            {
                shellID = GameManager.instance.RandomFloat();
            }
            if (shellID > shell.shellID && !dead)
            {
                iWinTiebreak = true;
            }
        }

        if (iWinTiebreak)
        {
            Debug.Log("I have priority!");
            int otherD = shell.daddy == null ? -1 : shell.daddy.playerNum;
            Vector3 pos = (transform.position + shell.transform.position) * 0.5f;
            Clash(parentChar, shell.parentChar, pos, otherD);


        }
        else
        {
            Debug.Log("They have priority!");
            Delete();
        }

        // The clash stat goes to this shell's owner, or to the other shell's owner when this shell
        // has none.
        if (daddy)
        {
            daddy.stats[PlayerData.Stat.clashes]++;
        }
        else if (shell.daddy)
        {
            shell.daddy.stats[PlayerData.Stat.clashes]++;
        }

    }

    /// <summary>
    /// Reports whether any collider on this object touches any active player's collider.
    /// </summary>
    bool TouchingPlayer()
    {
        foreach (PlayerData p in GameManager.instance.activePlayers)
        {
            foreach (Collider2D collider in GetComponents<Collider2D>())
            {
                if (p.player != null && p.player.GetComponent<Collider2D>() && collider.IsTouching(p.player.GetComponent<Collider2D>()))
                {
                    return true;
                }
            }
        }
        return false;
    }

    bool TouchingShell()
    {
        // True if any active collider in the shell's hierarchy touches the layers in the mask
        // passed to IsTouchingLayers.
        foreach (Collider2D c in GetComponentsInChildren<Collider2D>())
        {
            if (c.gameObject.activeInHierarchy)
            {
                if (c.IsTouchingLayers(10))
                {
                    return true;
                }
            }
        }
        return false;
    }


    void OnTriggerStay2D(Collider2D coll)
    {
        // Stay and exit keep submerged in step with overlap with water, even after a skip.
        if (coll.gameObject.tag == "Water")
        {
            submerged = true;
        }
    }
    void OnTriggerExit2D(Collider2D coll)
    {
        if (coll.gameObject.tag == "Water")
        {
            submerged = false;
        }
    }

    /// <summary>
    /// Turns on deadlyToSelf and restores collision with the owner that Start turned off.
    /// </summary>
    void MakeDeadly()
    {
        deadlyToSelf = true;
        if (playerCollider != null)
            Physics2D.IgnoreCollision(physicalCollider, playerCollider, false);
    }

    /// <summary>
    /// Waits deadlyFrames physics steps before calling MakeDeadly.
    /// </summary>
    IEnumerator MakeDeadlyTimer()
    {

        for (int i = 0; i < deadlyFrames; ++i)
        {
            yield return new WaitForFixedUpdate();
        }
        MakeDeadly();

    }

    /// <summary>
    /// Plays clash effects on every client and then explodes as type 1, which picks the clash
    /// explosion and sets the Clashed status.
    /// </summary>
    public void Clash(int p1, int p2, Vector2 pos, int otherDaddy = -1) //tell everyone to destroy self
    {
        if (!dead)
        {
            if (!NetworkManager.Online())
            {
                ClashEffects(transform.position, (byte)p1, (byte)p2);
            }
            else
            {
                photonView.RPC("ClashEffects", PhotonTargets.All, transform.position, (byte)p1, (byte)p2);
            }
            Explode(1, Vector3.zero, pos, otherDaddy);
        }
    }



    [PunRPC]
    void ClashEffects(Vector3 position, byte p1, byte p2)
    {

        // A shell that already faked an explosion only plays the clash sound; a dead one plays
        // nothing.
        if (!fakeExplode)
        {
            if (!dead)
            {
                ParticleManager.instance.spawnClash(position, p1, p2);
                Debug.Log("Playing clash sound.");
                RuntimeManager.PlayOneShot("event:/Clash", MusicManager.instance.normalizeSoundPosition(position));
            }
        }
        else
            ClashSound(position);
    }

    void ClashSound(Vector3 position)
    {
        RuntimeManager.PlayOneShot("event:/Clash", MusicManager.instance.normalizeSoundPosition(position));
    }

    /// <summary>
    /// Parameterless form, used by the lobber and sticky fuses through Invoke.
    /// </summary>
    public void Explode()
    {
        Explode(Vector3.zero);
    }
    private void Explode(Vector3 normal)
    {
        Explode(0, normal);
    }

    void Explode(byte type, Vector3 normal)
    {
        Explode(0, normal, transform.position);
    }

    /// <summary>
    /// Online, the RPC carries the sender's current position, so every client places the explosion
    /// at the same spot.
    /// </summary>
    public void Explode(byte type, Vector3 normal, Vector2 position, int otherDaddy = -1)
    {
        if (!NetworkManager.Online())
        {
            ExplodePrivate(type, normal, transform.position, otherDaddy);
        }
        else
        {
            photonView.RPC("ExplodePrivate", PhotonTargets.All, type, normal, (Vector2)transform.position, otherDaddy);
        }
    }

    /// <summary>
    /// Local-only explosion with killRadius 0, used on clients that do not own the hit player. It
    /// sets fakeExplode and deletes only this client's copy.
    /// </summary>
    public void ExplodeFake()
    {
        if (GameManager.instance.sceneRuntime > 1)
        {
            ShakeManager.instance.Shake(impactShake);
            RuntimeManager.PlayOneShot("event:/Impact_Terrain", MusicManager.instance.normalizeSoundPosition(transform.position));
        }
        if (explosions == null)
            explosions = defaultExplosions;
        GameObject go = Instantiate(explosions[0], transform.position, Quaternion.identity);
        go.GetComponent<ExplosionScript>().killRadius = 0;
        go.GetComponent<ExplosionScript>().daddy = daddy;
        Debug.Log("Fake Explosion");
        fakeExplode = true;
        Delete(false);
    }

    [PunRPC]
    void ExplodePrivate(byte type, Vector3 normal, Vector2 pos, int otherDaddy = -1)
    {
        // The dead and Living check makes this run at most once per shell on each client.
        if (!dead && currentStatus == ShellStatus.Living)
        {
            dead = true;

            // A stuck shell keeps its parented position; other shells snap to the position that
            // was sent.
            if (!ModActive(ModManager.Mod.StickyShells))
            {
                transform.position = pos;
            }
            RaycastHit2D hit = Physics2D.Raycast(transform.position - transform.right, transform.right, explodeLayer.value);
            // Dirt is only spawned for explosions given a surface normal, and only when the
            // raycast reports a positive distance.
            if (!normal.Equals(Vector3.zero))
            {
                if (hit.distance > 0)
                {
                    ParticleManager.instance.spawnDirt(transform.position - transform.right, normal);
                }
            }

            // No impact sound or shake during the first second of the scene.
            if (GameManager.instance.sceneRuntime > 1)
            {
                RuntimeManager.PlayOneShot("event:/Impact_Terrain", MusicManager.instance.normalizeSoundPosition(transform.position));
                ShakeManager.instance.Shake(impactShake);
            }

            if (explosions == null)
                explosions = defaultExplosions;
            GameObject go = Instantiate(explosions[type], transform.position, Quaternion.identity);
            ExplosionScript es = go.GetComponent<ExplosionScript>();
            es.shellFather = this;
            es.daddy = daddy;
            es.daddyID = parentChar;
            es.SetShellInstanceID(this.gameObject.GetInstanceID());
            es.skipped = skipped;
            es.charged = charged;
            // Type 1 is a clash: the other owner (if any, shown by an index of 0 or more) is
            // recorded as a second owner, and the status becomes Clashed instead of Exploded.
            if (type == 1)
            {
                if (otherDaddy >= 0)
                {
                    es.secondDaddy = GameManager.instance.GetPlayer(otherDaddy);
                }
                currentStatus = ShellStatus.Clashed;
            }
            else
            {
                currentStatus = ShellStatus.Exploded;
            }
            Instantiate(pop, transform.position, Quaternion.identity);

            //Destroy child shells
            foreach (ShellScript s in GetComponentsInChildren<ShellScript>())
            {
                s.transform.SetParent(null, true);
                s.ExplodePrivate(type, normal, pos, otherDaddy);
            }

            // If this shell is stuck to a player, that player is hit too.
            foreach (Player p in GetComponentsInParent<Player>())
            {
                KillPlayer(p);
            }
            Delete();
        }
    }

    void Delete(bool allInstances = true)
    {
        // Offline, or when allInstances is false, only the local copy is deleted; otherwise every
        // client runs DeletePrivate.
        if (!NetworkManager.Online() || !allInstances)
        {
            DeletePrivate();
        }
        else
        {
            photonView.RPC("DeletePrivate", PhotonTargets.All);
        }
    }

    [PunRPC]
    public void DeletePrivate()
    {
        dead = true;
        if (skipInstance != null)
            skipInstance.release();
        sprite.enabled = false;
        lobber.SetActive(false);
        stickyLobber.SetActive(false);
        outline.GetComponent<SpriteRenderer>().enabled = false;
        normalShadow.SetActive(false);
        // rb is fetched again because sticking destroys the rigidbody.
        rb = GetComponent<Rigidbody2D>();
        if (rb)
        {
            GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            GetComponent<Rigidbody2D>().isKinematic = true;
        }

        foreach (Collider2D c in GetComponentsInChildren<Collider2D>())
        {
            c.enabled = false;
        }
        if (smokeParticle)
        {
            smokeParticle.transform.SetParent(null);
            smokeParticle.transform.localScale = new Vector3(1,1,1);
            smokeParticle.Stop();
            Destroy(smokeParticle.gameObject, 5.1f);
        }
        if (curvature != 0)
        {
            curveParticle.transform.SetParent(null);
            Destroy(curveParticle.gameObject, 5.1f);
        }
        if (currentStatus == ShellStatus.Living)
        {
            currentStatus = ShellStatus.Deleted;
        }

        Invoke("DestroySelf", 0.5f);
    }

    /// <summary>
    /// Only the client that owns the view calls network destroy, which removes the shell for
    /// everyone.
    /// </summary>
    void DestroySelf()
    {
        currentStatus = ShellStatus.Deleted;
        if (photonView.isMine)
            PhotonNetwork.Destroy(gameObject);
    }

    void Bounce(Vector2 normal, bool subtract = true)
    {
        // Any bounce makes the shell able to hit its owner.
        MakeDeadly();

        // For example, with a 0.1 s cooldown, bounces at 1.00 s and 1.05 s use up only one count.
        if (subtract && Time.fixedTime - lastBounced > bounceCooldown)
            bounces--;

        // lastVel is reflected instead of the current velocity, which the contact has already
        // changed.
        Vector2 vel = Vector2.Reflect(lastVel, normal);
        rb.velocity = vel;

        lastBounced = Time.fixedTime;

        // Lobbers lose speed by lobberFalloff and start their fuse on each bounce. Later fuses
        // find the shell dead and do nothing in ExplodePrivate.
        if (ModActive(ModManager.Mod.Lobbers) && rb)
        {
            rb.velocity *= settings.lobberFalloff;
            StartCoroutine(AnimateLobber(false));
            Invoke("Explode", settings.lobberFuseTime);
        }
    }

    /// <summary>
    /// Reads the owner's mods and sets bounce count, look, scale and explosion set; Start calls it
    /// after daddy is known.
    /// </summary>
    void ActivateMods()
    {
        if (daddy)
        {
            parentMods = new List<ModObject>(daddy.personalMods);
            parentMods_negative = new List<ModObject>(daddy.personalNegativeMods);
        }

        if (ModActive(ModManager.Mod.FatClouds))
            StartCoroutine(DankSmoke());

        // The bounce count follows the first mod found in this order: BouncierShells gives 3,
        // BouncyShells gives 1, and none gives 0.
        if (ModActive(ModManager.Mod.BouncierShells))
            bounces = 3;
        else if (ModActive(ModManager.Mod.BouncyShells))
            bounces = 1;
        else
            bounces = 0;

        bool lobberMode = ModActive(ModManager.Mod.Lobbers) || ModActive(ModManager.Mod.StickyShells);
        //DO NOT SET CANVAS ACTIVE BECAUSE INFLATASPHERE MIGHT BE ACTIVE
        outline.SetActive(!lobberMode);
        // Lobber and sticky shells hide the normal sprite and circle collider and show their own
        // sprite in the owner's colour.
        if (lobberMode)
        {
            GetComponent<CircleCollider2D>().enabled = false;

            sprite.enabled = false;
            if (ModActive(ModManager.Mod.Lobbers))
            {
                lobber.SetActive(true);
                lobber.GetComponent<SpriteRenderer>().color = color;

                bounces = 10; //needed for icy roads vs. frozen level
                bigCollider.enabled = false;
            }
            else
            {
                stickyLobber.SetActive(true);
                stickyLobber.GetComponent<SpriteRenderer>().color = color;
            }
        }
        if (ModActive(ModManager.Mod.BigShells))
        {
            if (lobberMode)
            {
                // Big lobbers are scaled to 0.6 of the big size, which is (0.18, 0.15, 0.06).
                transform.localScale = new Vector3(0.3f, 0.25f, 0.1f) * 0.6f;
            }
            else
            {
                transform.localScale = new Vector3(0.3f, 0.25f, 0.1f);
            }
        }

        UpdateShadow();
        explosions = (ModActive(ModManager.Mod.BigShells)) ? bigExplosions : defaultExplosions;
    }

    /// <summary>
    /// Targets the nearest living player who is not the owner. With no target, the offset stays
    /// zero and no force is added.
    /// </summary>
    void HomeIn()
    {
        if (!rb)
        {
            return;
        }
        // find tns player pos
        Vector3 tns = transform.position;
        float closestDistance = float.MaxValue;
        foreach (PlayerData p in GameManager.instance.GetLivingPlayers())
        {
            if (p.playerNum != parentNum)
            {
                float distance = (p.player.transform.position - transform.position).magnitude;
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    tns = p.player.transform.position;//closest tns
                }
            }
        }

        //********MATH TIME*********
        //get vectors for distance to tns
        Vector3 tns_vel = tns - transform.position;

        if (tns_vel.magnitude > 0)
        {
            // Uses the part of the offset along the shell's up axis, which lies across its flight
            // path because CorrectAngle aligns transform.right with velocity.
            Vector3 fw = Vector3.Project(tns_vel, -transform.up);
            Vector3 bk = Vector3.Project(tns_vel, transform.up);
            Vector3 tns_dist = (fw.magnitude > bk.magnitude) ? bk : fw;//which way to hone in on the tns
            // The steering force is clamped between homingShellmin and homingShellmax and scaled
            // by homingShellCurve at the distance to the target. A zero side component stays zero,
            // because its normalized form is zero.
            tns_dist = Vector3.ClampMagnitude(tns_dist, settings.homingShellmax);

            if (tns_dist.magnitude < settings.homingShellmin)
            {
                tns_dist = tns_dist.normalized * settings.homingShellmin;
            }
            rb.AddForce(tns_dist * settings.homingShellCurve.Evaluate(tns_vel.magnitude));
        }
        //addforce already makes vectors proportional to mass
    }

    IEnumerator CastToWall(Vector3 vel)//Does not work because unreliable. DO NOT USE!
    {
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();
        RaycastHit2D hit = Physics2D.CircleCast(transform.position, physicalCollider.radius, vel, 2, explodeLayer);
        transform.position = hit.centroid;
    }

    public bool canClashWithSelf
    {
        get
        {
            // True once this shell has lived about 0.4 s, counted down in Update.
            return dontClashWithSelfTime <= 0;
        }
    }

    public bool underwater
    {
        get
        {
            return submerged;
        }
    }

    public bool CanClashWith(ShellScript otherShell)
    {
        if (!otherShell)
        {
            return false;
        }
        // Shells from the same owner only clash once at least one of them is past its self-clash
        // delay; shells from different owners, or with no owner, always may.
        if (otherShell.daddy && daddy && otherShell.daddy == daddy)
        {
            if (otherShell.canClashWithSelf || canClashWithSelf)
            {
                return true;

            }
            return false;
        }
        return true;

    }

    /// <summary>
    /// A negative personal mod turns a mod off and a personal mod turns it on; otherwise the global
    /// mod state decides. For example, a global Lobbers mod listed in the owner's negative mods
    /// reads as false.
    /// </summary>
    public bool ModActive(ModManager.Mod m)
    {
        foreach (ModObject mod in parentMods_negative)
        {
            if (mod != null && mod.type == m)
            {
                return false;
            }
        }
        foreach (ModObject mod in parentMods)
        {
            if (mod != null && mod.type == m)
            {
                return true;
            }
        }

        return ModManager.ModActive(m);
    }
}
