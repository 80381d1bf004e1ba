/*
 * Drives one networked tank. It reads controller input, applies custom gravity, suspension, drag
 * and jump forces to a Rigidbody2D, aims and fires shells or lasers, and resolves collisions,
 * stuns, freezes and deaths while driving FMOD sounds. Awake caches components before any data
 * exists. LinkData then attaches a PlayerData and calls Initialize, which creates the sound
 * instances, seeds ammo and starts the reload, stick-flick and character-setup coroutines.
 * FixedUpdate applies the physics and, on the owning client, gravity and driving input; Update
 * handles aiming, shooting, jumping and health regen; LateUpdate carries the tank along with
 * moving ground. Most effects come in pairs: a public wrapper calls the [PunRPC] "Private" method
 * directly offline, or sends it to all clients through the PhotonView online.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using FMOD.Studio;
using TMPro;

public class Player : Photon.PunBehaviour
{
    /// <summary>
    /// When set, UpdateKinematic makes the body kinematic exactly as it does for a dead tank, and
    /// skips every ownership rule below it.
    /// </summary>
    public bool forceKinematic;
    /// <summary>
    /// Only matters while the tank is alive: UpdateDeathColliders then leaves the colliders and the
    /// physics child as they are. Dead tanks still get them switched off.
    /// </summary>
    public bool overrideColliderActive;

    //SFX
    EventInstance collisionTerrainInstance;
    /// <summary>
    /// Volume parameter of the terrain-collision event. CollisionAudio sets it to relative
    /// collision speed / 30, so a 15 unit/s impact gives 0.5.
    /// </summary>
    ParameterInstance Collision_Terrain_Volume;
    EventInstance tankCollisionInstance;
    ParameterInstance tankCollisionPitchInstance;
    EventInstance firingPinInstance;
    PLAYBACK_STATE firingPinState;
    /// <summary>
    /// Pin parameters in characterID order for IDs 0 to 4 (the same ID-to-parameter mapping
    /// InitializeCharacter and SetEngineSound use). Initialize indexes it directly with
    /// characterID, so the ID must fall inside the array.
    /// </summary>
    ParameterInstance[] firingPinParameterArray;
    EventInstance grappleShotInstance;
    PLAYBACK_STATE grappleShotState;
    ParameterInstance momoPinMod;
    ParameterInstance nalaniPinMod;
    ParameterInstance wagnerPinMod;
    ParameterInstance rohanPinMod;
    ParameterInstance santiPinMod;
    EventInstance tankMoveInstance;
    EventInstance chargeSfxInstance;
    PLAYBACK_STATE chargeSfxState;
    ParameterInstance momoEngineMod;
    ParameterInstance nalaniEngineMod;
    ParameterInstance wagnerEngineMod;
    ParameterInstance rohanEngineMod;
    ParameterInstance santiEngineMod;
    ParameterInstance goldEngineMod;
    PLAYBACK_STATE teslaProxState;

    EventInstance teslaProx;
    ParameterInstance proxMod;
    EventInstance grappleSFX;
    ParameterInstance grappleSFXparam;
    PLAYBACK_STATE grappleSfxState;
    public EventInstance jetpackSFX;
    public ParameterInstance jetpackSfxParam;
    EventInstance slippyLoop;
    ParameterInstance slippyMod;
    /// <summary>
    /// Target and current value of the slippy-tread loop parameter. SlippyLoopIncrease moves the
    /// current value up toward the target; SlippyLoopDecrease lets it fall.
    /// </summary>
    float slippyModTarget;
    float slippyLerp;

    const string slidingString = "sliding";

    public PlayerOptions settings;

    /// <summary>
    /// Reset to 0 by UpdateFrames whenever the ground detector reports contact. TestSuperSpin
    /// compares it with settings.superSpinFrames to decide whether an air super spin waits one
    /// physics step.
    /// </summary>
    private int airFrames;
    /// <summary>
    /// Time.time of the last fast stick flick that TestSlam detected. SuperSpinSmashTriggered and
    /// TestSuperFlip treat a flick as live for settings.spinWindowSmash seconds.
    /// </summary>
    private float lastSmashed;
    /// <summary>
    /// Time.time of the last hop effect. The air-jump effect replays the hop effect only when more
    /// than 0.2 s have passed since then, so a hop and jet in quick succession don't double the hop
    /// sound.
    /// </summary>
    private float lastShortHopped;

    [HideInInspector]
    public Rigidbody2D rb;
    [HideInInspector]
    SpriteRenderer spr;
    public GroundDetector ground;
    public TopDetector top;
    public Transform dummyview;
    public Transform physics;
    [HideInInspector]
    public Transform view;
    [HideInInspector]
    public TankViewUtility viewUtil;
    public GameObject shell;
    public GameObject cannon;
    public Transform shellSpawn;
    public Transform grappleSpawn;
    public SquanchDetector squanchDetector;
    [HideInInspector]
    public CircleCollider2D[] wheelColliders;
    public GameObject[] wheelsGO;
    [HideInInspector]
    public Vector3[] initialSuspensionPositions;
    public LayerMask terrainLayer;
    public LayerMask laserLayer;
    public LayerMask staticTerrainLayer;
    public LayerMask grappleMask;
    /// <summary>
    /// UpdateClipping moves the tank between these two layers: noClipLayer while sliding fast on
    /// the ground with nothing on top, clipLayer otherwise. MakeEtherealRecursive uses the literal
    /// 13, which equals clipLayer.
    /// </summary>
    private int noClipLayer = 11;
    private int clipLayer = 13;

    const string idle = "Idle";
    public const string edging = "edging";
    /// <summary>
    /// Base acceleration multiplied into every hand-applied gravity force (sticky, slide and entry
    /// pushes). These forces stand in for Unity gravity while gravityScale is 0 on the ground.
    /// </summary>
    float gravity = 9.8f;

    const string testy = "Testy";

    /// <summary>
    /// Raw activity flag, written only through SetActivePrivate. The active property also requires
    /// the emote wheel and pause menu to be closed before input is read.
    /// </summary>
    public bool _active;
    /// <summary>
    /// Two separate invincibility sources; the invincible property is true when either is set.
    /// SetInvinciblePrivate writes startingInvincibility for round-start calls and p_invincible
    /// otherwise.
    /// </summary>
    public bool p_invincible = false;
    public bool startingInvincibility = false;
    [HideInInspector]
    public bool controlStun = false;
    /// <summary>
    /// Set during a jump and during any stun. While set, UpdateGravity uses plain rigid gravity,
    /// UpdateDrag uses jump drag and refills the landing counters, and driving input is ignored.
    /// </summary>
    private bool gravCancel = false;
    /// <summary>
    /// While set, UpdateClipping returns early so the layers MakeEtherealRecursive assigned are not
    /// overwritten each physics step.
    /// </summary>
    private bool ethereal = false;

    public LayerMask jingusBlockLayer;
    /// <summary>
    /// Jump sound event paths, swapped for their gold variants in InitializeCharacter when
    /// data.isGoldWagner is set.
    /// </summary>
    string JumpHopPath = "event:/Movement_Jump_Hop";
    string JumpJetPath = "event:/Movement_Jump_Jet";
    string JumpHopJetPath = "event:/Movement_Jump_HopJet";

    [HideInInspector]
    public bool sticky = true;
    [HideInInspector]
    public float zOffset = 2;

    [HideInInspector]
    public bool fireHeld;
    [HideInInspector]
    public bool aiming;
    [HideInInspector]
    public bool flipping;
    [HideInInspector]
    public bool fliplock;
    [HideInInspector]
    public bool superFlip;
    LineRenderer treadLine;
    Vector3[] initialTreadPositions;

    [HideInInspector]
    public int maxAmmo = 2;
    [HideInInspector]
    public int ammo;
    public int startingAmmo = 2;
    public int startingAmmoTargetTest = 2;
    /// <summary>
    /// Armed by every real shot and cleared by CoughShot. So with the CoughShot mod, only the first
    /// dry trigger pull after running out coughs; later pulls dry-fire.
    /// </summary>
    public bool blankAmmo;
    /// <summary>
    /// Minimum seconds between shots, compared against Time.time - lastShot. At 0, only a shot
    /// already taken in the same frame could block the next.
    /// </summary>
    public float shootCooldown = 0;
    private float lastShot;
    protected float reloadTime;
    /// <summary>
    /// Real-time seconds (Time.realtimeSinceStartup) of the last grounded frame, refreshed in
    /// Update and read by CanCoyoteJump.
    /// </summary>
    protected float lastGrounded = 0;
    [HideInInspector]
    public float cannonAngle;
    [HideInInspector]
    public float targetAngle;

    /// <summary>
    /// Remaining air jumps. Filled to settings.maxBoosts in Awake and again by HitGround on every
    /// landing; BoostJump and DoubleJump spend them.
    /// </summary>
    private int boosts;
    /// <summary>
    /// Landing-step count copied from settings in Initialize. UpdateDrag refills landingFrames to
    /// it while airborne or jumping.
    /// </summary>
    private int glompFrames;
    /// <summary>
    /// Counts consecutive shots fired within 1 unit of the previous shot's position; Shoot resets
    /// it when the tank has moved.
    /// </summary>
    private int campingShots;
    public bool conserveBoost;
    /// <summary>
    /// UpdateGravity sets this back to down at the end of every call. The slide branch reads it to
    /// tell uphill from downhill motion.
    /// </summary>
    public Vector2 gravityDirection;
    public bool UPDATE_CENTER_OF_MASS = true;
    public bool AUTO_SUPER_SPINS = true;
    public bool CONTROL_STUN_SHOOT = true;
    public bool CONTROL_STUN_ROTATE = true;
    /// <summary>
    /// Rigidbodies of the grapple chain, added in order from the tank outward by StartGrapple.
    /// DeleteGrapple destroys link objects and only removes the SpringJoint2D from any other body.
    /// </summary>
    List<Rigidbody2D> grapples = new List<Rigidbody2D>();

    private CameraController cameraController;
    /// <summary>
    /// prevUp and prevPos feed the rotation and slide-distance stats. prevPosFixed is the position
    /// at the start of the current physics step, restored by RollBackPositionFixed.
    /// </summary>
    protected Vector2 prevUp;
    protected Vector2 prevPos;
    protected Vector2 inputVector;
    protected Vector2 prevPosFixed;

    public PlayerData data;
    [HideInInspector]
    public bool touchingTerrain = false;
    [HideInInspector]
    public bool touchingStaticTerrain = false;

    private bool right = true;
    private float spawntime;
    private float chargeAmount;
    /// <summary>
    /// landingFrames counts down the post-landing "glomp" in UpdateDrag. springingFrames is the
    /// window after touchdown in which a jump becomes a spring jump.
    /// </summary>
    public int landingFrames = 0;
    public int springingFrames = 0;

    [HideInInspector]
    public int lastBoopedByPlayer = -1;
    /// <summary>
    /// Decremented every physics step and set to bounceBufferMax (10) by Bounce, so two terrain
    /// bounces are at least 10 physics steps apart.
    /// </summary>
    protected int bounceBuffer = 0;
    protected int bounceBufferMax = 10;

    [HideInInspector]
    public float gibForce;
    [HideInInspector]
    public float gibMaxTorque;
    public GameObject[] gibs;

    [HideInInspector]
    public bool isSlideEmitting;
    [HideInInspector]
    public bool isSlideWaterEmitting;

    bool cannonSubmerged;

    public float cannonAngleChangeReset = 600;

    bool bufferJump;
    bool jumping;

    /// <summary>
    /// True while AngularDragCurve runs, so UpdateDrag does not overwrite the boosted angular drag.
    /// </summary>
    bool superSpinning;
    /// <summary>
    /// Set for a given time by Boop. While set, TestSticky forces sliding and UpdateGravity skips
    /// the slide-gravity branch.
    /// </summary>
    bool booped;
    bool WAVEDASH;
    [HideInInspector]
    public bool jetpacking;

    /// <summary>
    /// Physics steps since the object was created. Deathmatch spawn overlap checks (TestFailSafe)
    /// only run during the first 20.
    /// </summary>
    int fixedFramesLived = 0;
    /// <summary>
    /// Set when round-start invincibility is switched off. Update keeps calling
    /// SetInvincible(false, true) each frame for as long as the tank still reports invincible.
    /// </summary>
    private bool cancelInvincibility;
    public GrappleLineRender grappleLineRender;
    bool grappleActive = false;
    bool grappleStuck;

    /// <summary>
    /// Bump grace flag. GetStunned sets it; Stun clears it 0.5 s in or when the stun ends.
    /// BumpPlayer and BumpCheck ignore new bumps while it is set.
    /// </summary>
    bool stunMeOnceDontGetStunnedAgain;
    [HideInInspector]
    public bool dead_;

    public GameObject shieldPrefab;

    public GameObject afterlifeTarget;

    public LayerMask shotPredictMask;
    public LayerMask shadowPredictMask;

    [HideInInspector]
    public Vector3 prevVelocity;

    [HideInInspector]
    public bool champagneActive;
    /// <summary>
    /// Marks that the champagne cork has been fired. ActivateMods clears it when it restocks the
    /// cork, so only one cork flies per restock.
    /// </summary>
    bool shotCork;

    /// <summary>
    /// Set by the first accepted Die call and cleared in LateUpdate, so a second death call in the
    /// same frame is ignored.
    /// </summary>
    bool killedThisFrame;

    /// <summary>
    /// Online tanks start with gravityScale 0 and only a sticky push toward their floor. Update
    /// clears this once the tank becomes active, after which normal gravity logic runs.
    /// </summary>
    bool onlineZeroGrav = false;

    float angularDrag;

    /// <summary>
    /// Seconds of the current airborne stretch. UpdateStats uses it to raise the longest-hangtime
    /// stat as it grows and resets it on any contact.
    /// </summary>
    float hangTime;

    RaycastHit2D suspensionCast;

    [HideInInspector]
    public float[] suspensionHeights = new float[8];

    [HideInInspector]
    public GameObject shield;

    Vector2 squanchDir;

    /// <summary>
    /// Distance from spawnPos beyond which TestPositionFailSafe drops the player out (lobby) or
    /// deletes the tank.
    /// </summary>
    public float failSafeDistance;
    [HideInInspector]
    public PlayerSync sync;

    [HideInInspector]
    public bool canRegenerateHealth;
    [HideInInspector]
    public bool lightninged;
    [HideInInspector]
    public float health = 1f;

    [HideInInspector]
    public OffScreenBubble offScreenBubble;

    private bool cancel;
    [HideInInspector]
    public Vector2 lastVelocity;
    [HideInInspector]
    public float lastGlompVelocity;

    public PhysicsMaterial2D frictionlessMaterial;
    public PhysicsMaterial2D frictionMaterial;

    /// <summary>
    /// Cached in Awake so UpdateDeathColliders can toggle every child collider without searching
    /// each frame. The two filters restrict overlap tests to the terrain and static-terrain layers.
    /// </summary>
    protected Collider2D[] colliders;
    protected ContactFilter2D terrainContactFilter;
    protected ContactFilter2D staticTerrainContactFilter;

    [HideInInspector]
    public bool meteoring = false;
    Coroutine grappleCoroutine;
    Coroutine flipCoroutine;

    /// <summary>
    /// Cleared at the start of each physics step. Each collision handler then treats a given target
    /// or player at most once per step.
    /// </summary>
    TargetModeTarget collidedTarget;

    Player lastSquanchedPlayer;

    [HideInInspector]
    public Vector2 lastForceAdd;

    public GameObject nameObject;
    TextMeshPro nameText;
    public SpriteRenderer littleTriangle;

    /// <summary>
    /// Global switch checked by Rumble before any controller vibration.
    /// </summary>
    public static bool rumblerEnabled = false;
    Vector3 spawnPos;
    Vector3 lastShotPos;

    public GameObject laser;

    /// <summary>
    /// Largest velocity seen during the landing steps. ShortJump clears it when a spring jump
    /// fires.
    /// </summary>
    Vector2 landSpringVelocity;

    [HideInInspector]
    public bool frozen;
    public IceBlock iceBlock;
    /// <summary>
    /// Mass from the prefab, restored by UpdateIce once the tank thaws.
    /// </summary>
    float defaultMass;
    /// <summary>
    /// Time.frameCount of the last freeze or thaw. Freeze and UnfreezePrivate ignore calls within 3
    /// frames of it unless forced.
    /// </summary>
    float lastFrozenFrame;

    /// <summary>
    /// When off, both tick methods report true every call. When on, the physics and standard timers
    /// advance only after their delays, and HighFramesTick and HighFramesPhysicsTick report when
    /// that happens.
    /// </summary>
    public bool HIGH_FRAMES_MODE;
    public float HIGH_FRAMES_PHYSICS_DELAY = 0.1f;
    public float HIGH_FRAMES_STANDARD_DELAY = 0.1f;
    float HighFramesLastUpdatedPhysics;
    float HighFramesLastUpdated;
    /// <summary>
    /// Steps left before TestFailSafe treats the tank as stuck in terrain. It restarts at
    /// settings.failSafeFrames whenever a step is clear.
    /// </summary>
    int failSafeFrames;

    private const string hazard = "Hazard";
    const string forcedHazard = "ForcedHazard";
    const string endOwnership = "EndOwnership";
    const string terrainShellPassthrough = "TerrainShellPassthrough";
    const string grappleLink = "GrappleLink";
    const string grass = "Grass";
    const string slippery = "Slippery";
    const string physicsObject = "PhysicsObject";

    /// <summary>
    /// Normal localScale of a tank. Suspension force positions and shield size are scaled by
    /// localScale.x / DEFAULT_SCALE so size mods keep the same handling.
    /// </summary>
    public static float DEFAULT_SCALE = 0.1347593f;
    /// <summary>
    /// Shared across all tanks. IsSlippery is true only when this is set and the ground is tagged
    /// Slippery.
    /// </summary>
    public static bool treadableIce = false;
    /// <summary>
    /// Squashed tanks left in the scene as props. DeathFX destroys the oldest once more than 20 are
    /// queued.
    /// </summary>
    public static Queue<Player> squanchCorpses = new Queue<Player>();

    /// <summary>
    /// Sent over the network as its int value (Shot 0 through Delete 7). DiePrivate's freeze-tag
    /// switch relies on those numbers.
    /// </summary>
    public enum ReasonForDeath
    {
        Shot, Squanch, Suicide, PhysicsObject, Fell, TooLongOffscreen, Lightning, Delete
    }

    /// <summary>
    /// Caches components for later frames: one CircleCollider2D per entry in wheelsGO (same index),
    /// the body, its prefab mass and every child collider. It also records the spawn point for the
    /// position fail-safe and reads reload time, boost count and fail-safe steps from settings. No
    /// PlayerData is linked yet, so nothing here may touch data.
    /// </summary>
    virtual public void Awake()
    {
        nameText = nameObject.GetComponentInChildren<TextMeshPro>();
        wheelColliders = new CircleCollider2D[wheelsGO.Length];
        for (int i = 0; i < wheelsGO.Length; i++)
        {
            wheelColliders[i] = wheelsGO[i].GetComponent<CircleCollider2D>();
        }
        rb = GetComponent<Rigidbody2D>();
        defaultMass = rb.mass;
        spr = GetComponent<SpriteRenderer>();
        treadLine = GetComponentInChildren<LineRenderer>();
        spawnPos = transform.position;

        prevUp = (Vector2)transform.up;
        prevPos = (Vector2)transform.position;
        prevPosFixed = (Vector2)transform.position;
        reloadTime = settings.reloadTime;
        boosts = settings.maxBoosts;
        sync = GetComponent<PlayerSync>();
        terrainContactFilter = new ContactFilter2D();
        terrainContactFilter.SetLayerMask(terrainLayer);

        staticTerrainContactFilter = new ContactFilter2D();
        staticTerrainContactFilter.SetLayerMask(staticTerrainLayer);

        colliders = GetComponentsInChildren<Collider2D>();
        failSafeFrames = settings.failSafeFrames;
    }

    public virtual void Start()
    {
        // Lobby and tutorial tanks (outside target mode) get ordinary invincibility. Arena tanks
        // get round-start invincibility, which is lifted through the cancelInvincibility path;
        // miniMe tanks get none.
        if ((GameManager.LobbyActive() || GameManager.IsInTutorial()) && !GameManager.IsTargetMode())
        {
            SetInvincible(true);
        }
        else if (GameManager.instance.PlayingInArena() && !data.miniMe)
        {
            SetInvincible(true, true);
        }
        if (MusicManager.instance != null)
            MusicManager.instance.checkMagic();

        // Online, tanks start floating with gravityScale 0 until they become active (see
        // onlineZeroGrav). The win screen is excluded so tanks drop there normally.
        if (NetworkManager.Online() && !GameManager.IsOnWinScreen())
        {
            onlineZeroGrav = true;
            rb.gravityScale = 0;
        }
    }

    /// <summary>
    /// Runs from LinkData once data is set. Every step sits inside one try block: any exception,
    /// for example from missing data, removes the tank on all clients instead of leaving a
    /// half-built one.
    /// </summary>
    public void Initialize()
    {
        try
        {
            transform.position = new Vector3(transform.position.x, transform.position.y, zOffset);
            tankCollisionInstance = RuntimeManager.CreateInstance("event:/Collision_Tank");
            tankCollisionInstance.getParameter("pitchMod", out tankCollisionPitchInstance);

            collisionTerrainInstance = RuntimeManager.CreateInstance("event:/Collision_Terrain");
            collisionTerrainInstance.getParameter("Volume", out Collision_Terrain_Volume);

            firingPinInstance = RuntimeManager.CreateInstance("event:/Fire_Pin");
            firingPinInstance.getParameter("momoPin", out momoPinMod);
            firingPinInstance.getParameter("wagnerPin", out wagnerPinMod);
            firingPinInstance.getParameter("rohanPin", out rohanPinMod);
            firingPinInstance.getParameter("nalaniPin", out nalaniPinMod);
            firingPinInstance.getParameter("santiPin", out santiPinMod);
            // Slots 0 to 4 follow characterID order, so indexing with characterID switches on this
            // character's pin layer.
            firingPinParameterArray = new ParameterInstance[] { nalaniPinMod, rohanPinMod, momoPinMod, wagnerPinMod, santiPinMod, wagnerPinMod };
            if (data.character != null)
                firingPinParameterArray[data.character.characterID].setValue(1);

            tankMoveInstance = RuntimeManager.CreateInstance("event:/Tank_Drive_Idle");
            tankMoveInstance.getParameter("momoEngineMod", out momoEngineMod);
            tankMoveInstance.getParameter("wagnerEngineMod", out wagnerEngineMod);
            tankMoveInstance.getParameter("rohanEngineMod", out rohanEngineMod);
            tankMoveInstance.getParameter("nalaniEngineMod", out nalaniEngineMod);
            tankMoveInstance.getParameter("santiEngineMod", out santiEngineMod);
            tankMoveInstance.getParameter("goldEngineMod", out goldEngineMod);

            teslaProx = RuntimeManager.CreateInstance("event:/TeslaBall_Prox");
            teslaProx.getParameter("proxMod", out proxMod);

            slippyLoop = RuntimeManager.CreateInstance("event:/Slippy_Treads");
            slippyLoop.getParameter("slippyMod", out slippyMod);

            jetpackSFX = RuntimeManager.CreateInstance("event:/Jetpack_Loop");
            jetpackSFX.getParameter("masterVol", out jetpackSfxParam);

            // The engine and slippy loops start here and keep playing; their mod parameters start
            // at 0 so they stay silent until SetEngineSound or the slippy methods raise them.
            nalaniEngineMod.setValue(0);
            wagnerEngineMod.setValue(0);
            rohanEngineMod.setValue(0);
            momoEngineMod.setValue(0);
            santiEngineMod.setValue(0);
            goldEngineMod.setValue(0);

            slippyMod.setValue(0);

            tankMoveInstance.set3DAttributes(RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
            tankMoveInstance.start();
            slippyLoop.set3DAttributes(RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
            slippyLoop.start();

            gravityDirection = Vector2.down;
            // Centre of mass starts at the body origin; UpdateCenterOfMass shifts it only while
            // airborne.
            rb.centerOfMass = Vector3.zero;
            initialSuspensionPositions = new Vector3[wheelsGO.Length];
            for (int i = 0; i < wheelsGO.Length; i++)
            {
                // Stores each wheel's rest offset from the tank centre in world space at link
                // time.
                initialSuspensionPositions[i] = wheelsGO[i].transform.position - transform.position;
            }

            spawntime = Time.time;
            canRegenerateHealth = true;
            health = 1f;
            // Target mode uses its own starting ammo. On the win screen the winner gets exactly
            // one shot (for the cork) and everyone else none, and no reload starts below.
            if (GameManager.IsTargetMode())
            {
                ammo = startingAmmoTargetTest;
            }
            else if (GameManager.IsOnWinScreen())
            {
                if (data.IsWinner())
                {
                    ammo = 1;
                }
                else
                {
                    ammo = 0;
                }
            }
            else
            {
                ammo = startingAmmo;
            }

            // Removes the placeholder view; InitializeCharacter creates the real one once the
            // character is known.
            Destroy(dummyview.gameObject);

            if (!GameManager.IsOnWinScreen())
            {
                StartCoroutine("reload");
            }
            // TestSlam runs for the tank's lifetime and feeds lastSmashed, which super spins and
            // super flips read.
            StartCoroutine("TestSlam");
            StartCoroutine(InitializeCharacter());
            data.wonLastRound = true;
            data.drinkEvents = new List<DrinkEvent>();
            // Applies mod-driven reload time, champagne state, scale, jetpack, invisibility and
            // grapple state. Called here after ammo is set so mod values take effect before the
            // first frame.
            ActivateMods();

            glompFrames = settings.glompFrames;
            // Every wheel starts with the longest suspension ray, so wheels reach down until
            // UpdateSuspension finds ground.
            for (int i = 0; i < suspensionHeights.Length; i++)
            {
                suspensionHeights[i] = settings.maxSuspensionHeight;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Player: Fatal initialization error. " + e.ToString());
            DeleteOnAllClients();
        }
    }

    /// <summary>
    /// Polls once per frame, logging each time, until data and its character exist. It then sets
    /// the character's pin parameter and music track, builds the character view as a child at local
    /// (0,3,0), colours it, picks gold jump sounds and starts the ethereal spawn for miniMe tanks.
    /// Failures delete the tank on all clients.
    /// </summary>
    private IEnumerator InitializeCharacter()
    {
        while (!data || data.character == null)
        {
            Debug.LogError("WAITING FOR CHARACTER ASSIGNMENT");
            yield return null;
        }
        try
        {
            if (data.character.characterID == 0)
                nalaniPinMod.setValue(1);
            else if (data.character.characterID == 1)
                rohanPinMod.setValue(1);
            else if (data.character.characterID == 2)
                momoPinMod.setValue(1);
            else if (data.character.characterID == 3)
                wagnerPinMod.setValue(1);
            else if (data.character.characterID == 4)
                santiPinMod.setValue(1);

            if (MusicManager.instance != null)
            {
                // The lobby turns the character track on without the won-last-round flag;
                // elsewhere that flag is passed through.
                if (GameManager.LobbyActive())
                    MusicManager.instance.trackOn(data.character.characterID, false);
                else
                    MusicManager.instance.trackOn(data.character.characterID, data.wonLastRound);
            }

            // The view is instantiated then parented, so its local position is set explicitly
            // afterwards.
            GameObject viewObj = Instantiate(data.character.viewPrefab, transform.position, Quaternion.identity);
            view = viewObj.transform;
            view.parent = transform;
            view.transform.localPosition = new Vector3(0, 3, 0);
            viewUtil = view.GetComponent<TankViewUtility>();
            viewUtil.player = this;
            viewUtil.particles = GetComponentInChildren<PlayerParticles>();
            viewUtil.SetColor(data.GetMainColor(), data.GetSecondaryColor(), Color.gray);

            if (data.isGoldWagner)
            {
                JumpHopPath = "event:/Movement_Jump_Hop_Gold";
                JumpJetPath = "event:/Movement_Jump_Jet_Gold";
                JumpHopJetPath = "event:/Movement_Jump_HopJet_Gold";
            }

            if (data.miniMe)
            {
                StartCoroutine(Ethereal());
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Player: Fatal character initialization error. " + e.ToString());
            DeleteOnAllClients();
        }
    }

    /// <summary>
    /// A frozen tank gets a mass of 99999, so collisions barely move the ice block; thawing
    /// restores the prefab mass.
    /// </summary>
    void UpdateIce()
    {
        if (frozen)
        {
            rb.mass = 99999;
        }
        else
        {
            rb.mass = defaultMass;
        }
    }

    /// <summary>
    /// Chooses the body type in priority order. Dead (which includes frozen) or forced tanks are
    /// kinematic, with motion zeroed only when frozen. Remote copies running their own physics are
    /// kinematic and held still. The owning client is dynamic. Remote copies outside desynced mode
    /// keep whatever body type they had.
    /// </summary>
    public void UpdateKinematic()
    {
        if (dead || forceKinematic)
        {
            rb.isKinematic = true;
            if (frozen)
            {
                rb.velocity = Vector2.zero;
                rb.angularVelocity = 0;
            }
            return;
        }
        if (NonLocalPhysicsActive())
        {
            rb.isKinematic = true;
            rb.angularVelocity = 0;
            rb.velocity = Vector2.zero;
        }
        else if (isMine)
        {
            rb.isKinematic = false;
        }
    }

    /// <summary>
    /// Sums contact counts over every child collider. Each collider's count is capped by the
    /// 100-slot buffer, and the search and buffers are allocated per call.
    /// </summary>
    int GetNumContacts()
    {
        int c = 0;
        Collider2D[] cols = GetComponentsInChildren<Collider2D>();
        foreach (Collider2D col in cols)
        {
            c += col.GetContacts(new ContactPoint2D[100]);
        }
        return c;
    }

    /// <summary>
    /// True on every call while high-frames mode is off. Otherwise it becomes true once
    /// HIGH_FRAMES_PHYSICS_DELAY unscaled seconds have passed since FixedUpdate last reset the
    /// physics timer.
    /// </summary>
    public bool HighFramesPhysicsTick()
    {
        return !HIGH_FRAMES_MODE || Time.unscaledTime - HighFramesLastUpdatedPhysics > HIGH_FRAMES_PHYSICS_DELAY;
    }

    /// <summary>
    /// Same test against the standard timer, which LateUpdate resets.
    /// </summary>
    public bool HighFramesTick()
    {
        return !HIGH_FRAMES_MODE || Time.unscaledTime - HighFramesLastUpdated > HIGH_FRAMES_STANDARD_DELAY;
    }

    public float HighFramesDeltaTime()
    {
        // Unscaled seconds since LateUpdate last reset the standard timer.
        return Time.unscaledTime - HighFramesLastUpdated;
    }

    public void RollBackPositionFixed()
    {
        // Restores the position captured at the start of the current physics step.
        transform.position = prevPosFixed;
    }

    /// <summary>
    /// Order matters: position snapshot, body type and mass first, so a frozen tank exits before
    /// any force is applied. Suspension and drag then run for every copy, while gravity, clipping,
    /// spin cap and driving run only on the owning client.
    /// </summary>
    public virtual void FixedUpdate()
    {
        fixedFramesLived++;
        prevPosFixed = (Vector2)transform.position;

        UpdateKinematic();
        UpdateIce();
        // Frozen tanks still refresh their layer so the ice block layer is applied, but receive no
        // forces.
        if (frozen)
        {
            UpdateClipping();
            return;
        }
        bounceBuffer--;

        Collider2D[] terrainTouchList = new Collider2D[1];
        // A one-slot buffer is enough because only "any overlap" matters: a count above 0 means
        // touching.
        touchingTerrain = rb.OverlapCollider(terrainContactFilter, terrainTouchList) > 0;
        Collider2D[] staticTerrainTouchList = new Collider2D[1];
        touchingStaticTerrain = rb.OverlapCollider(staticTerrainContactFilter, terrainTouchList) > 0;
        UpdateGravityNonLocal();
        // Suspension and drag need the character view and wheels, which exist only after
        // InitializeCharacter finishes.
        if (data != null && data.character != null)
        {
            UpdateSuspension();
            UpdateDrag();
        }
        // Per-step dedupe for collision handlers (see the field comments).
        collidedTarget = null;
        lastSquanchedPlayer = null;
        rb.inertia = settings.inertia;
        if (data && isMine)
        {

            if (data.character != null)
            {
                // Velocity at the start of the step, before the physics step runs. Collision
                // callbacks later in this step use it as the pre-impact velocity for bounces,
                // bumps and VelocityReset.
                lastVelocity = rb.velocity;
                if (UPDATE_CENTER_OF_MASS)
                {
                    UpdateCenterOfMass();
                }
                if (!onlineZeroGrav)
                {
                    UpdateGravity();
                }
                UpdateClipping();
                UpdateAngularVelocity();
                UpdateFrames();


                if (data.ModActive(ModManager.Mod.Jetpack) && jetpacking)
                {
                    UpdateJetpacking();
                }

                // Input is ignored for the first 0.1 s after Initialize so a held button from the
                // previous screen does nothing.
                if (active && Time.time - spawntime >= .1)
                {
                    HandleInputFixed();
                }

                if (!ground.grounded)
                {
                    prevVelocity = rb.velocity;
                }
            }
            // During a deathmatch spawn, the first 20 steps check whether the tank spawned inside
            // terrain.
            if (ModManager.DeathmatchActive())
            {
                if (fixedFramesLived < 20)
                {
                    TestFailSafe();
                }
            }
        }
        // Once the body has a nonzero recorded velocity, the projected-force fallback is no longer
        // needed.
        if (lastVelocity != Vector2.zero)
        {
            lastForceAdd = Vector2.zero;
        }
        // Remote desynced copies are frozen in place every step; their position comes from the
        // network sync instead.
        if (NonLocalPhysicsActive())
        {
            rb.drag = 0;
            rb.angularDrag = 0;
            rb.velocity = Vector3.zero;
            rb.gravityScale = 0;
        }
        if (HIGH_FRAMES_MODE && Time.unscaledTime - HighFramesLastUpdatedPhysics > HIGH_FRAMES_PHYSICS_DELAY)
        {
            HighFramesLastUpdatedPhysics = Time.unscaledTime;
        }
    }

    /// <summary>
    /// True only online, with a PhotonView, on a client that does not own the view. Offline, or
    /// without a view, every tank counts as local.
    /// </summary>
    public bool IsNonLocal()
    {
        if (!photonView)
        {
            return false;
        }
        if (NetworkManager.Online() && !photonView.isMine)
        {
            return true;
        }        
        return false;
    }

    /// <summary>
    /// Each wheel casts down along the tank's -up for its current suspension length. On a hit, the
    /// stored length eases toward the hit distance plus 0.1. With drive input, an upward force from
    /// suspensionDampenCurve(idealSuspensionHeight - distance) is applied at the wheel. Without a
    /// hit, the length eases back toward max. Last, the wheel collider's y offset follows the
    /// length, so wheels visibly drop into gaps.
    /// </summary>
    protected void UpdateSuspension()
    {
        for (int i = 0; i < wheelsGO.Length; i++)
        {
            suspensionCast = Physics2D.Raycast(wheelsGO[i].transform.position, -transform.up, suspensionHeights[i], ground.mask.value);
            // No suspension work while jumping, so the jump force is not fought by wheel pushes.
            if (suspensionCast.collider != null && !jumping)
            {
                float dist = ((Vector2)wheelsGO[i].transform.position - suspensionCast.point).magnitude;
                // The push only runs after the landing settle has finished, while there is drive
                // input, and on the local copy. Both force branches push the same amount; the
                // sticky branch only drops the push on treadable ice.
                if (landingFrames == 0 && Mathf.Abs(GetMoveX()) != 0 && !IsNonLocal())
                {
                    if (IsSticky())
                    {
                        // The force position is scaled by localScale.x / DEFAULT_SCALE, so big or
                        // small tanks apply it proportionally farther or nearer.
                        if (!IsSlippery())
                            rb.AddForceAtPosition(transform.up * settings.slippySuspensionStrength * settings.suspensionDampenCurve.Evaluate(settings.idealSuspensionHeight - dist), wheelsGO[i].transform.position * (transform.localScale.x / DEFAULT_SCALE));
                    }
                    else
                    {
                        rb.AddForceAtPosition(transform.up * settings.slippySuspensionStrength * settings.suspensionDampenCurve.Evaluate(settings.idealSuspensionHeight - dist), wheelsGO[i].transform.position * (transform.localScale.x / DEFAULT_SCALE));
                    }
                }
                // The 0.05 dead band stops endless tiny lerps. Example: stored 1.0, hit at 0.6
                // gives a target of 0.7; the 0.3 gap exceeds 0.05, so it lerps by
                // suspensionRaiseSpeed.
                if (Mathf.Abs(suspensionHeights[i] - (dist + .1f)) > .05f)
                {
                    suspensionHeights[i] = Mathf.Lerp(suspensionHeights[i], (dist + .1f), settings.suspensionRaiseSpeed);
                }
            }
            else
            {
                if (Mathf.Abs(suspensionHeights[i] - settings.maxSuspensionHeight) > .05f)
                {
                    suspensionHeights[i] = Mathf.Lerp(suspensionHeights[i], settings.maxSuspensionHeight, settings.suspensionLowerSpeed);
                }
            }
            CircleCollider2D collider = wheelColliders[i];
            // Offset y = -length × wheelHeight + radius × wheelOffset; a longer ray pushes the
            // wheel collider further down.
            collider.offset = new Vector2(collider.offset.x, -suspensionHeights[i] * settings.wheelHeight + collider.radius * settings.wheelOffset);
        }
    }

    /// <summary>
    /// Grounded tanks keep the centre of mass at the origin. Airborne tanks blend from the static
    /// to the spinning point by |angularVelocity| × multiplier / maxSpin; Vector3.Lerp clamps at 1.
    /// Example: multiplier 1 and spin at half of maxSpin sits halfway between the two points.
    /// </summary>
    protected void UpdateCenterOfMass()
    {
        if (ground.grounded)
        {
            rb.centerOfMass = Vector3.zero;
        }
        else
        {
            rb.centerOfMass = Vector3.Lerp(settings.staticCenterOfMass, settings.spinningCenterOfMass, (Mathf.Abs(rb.angularVelocity) * settings.centerOfMassLerpMultiplier) / settings.maxSpin);
        }
    }

    /// <summary>
    /// Does nothing while paused. Frozen tanks only keep their z offset and invincibility state
    /// current. Remote copies stop after the visual updates (cannon, particles, labels), so input,
    /// stats and regen run only on the owner.
    /// </summary>
    public virtual void Update()
    {
        if (Time.timeScale == 0)
        {
            return;
        }
        // Round-start invincibility is re-cancelled each frame until it reads false.
        if (cancelInvincibility && invincible)
        {
            SetInvincible(false, true);
        }
        Vector3 localPos = transform.localPosition;
        if (localPos.z != zOffset)
        {
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, zOffset);
        }
        if (frozen)
        {
            return;
        }
        if (active)
        {
            onlineZeroGrav = false;
        }
        // Runs every frame, including for remote copies, so any client that sees a tank far out of
        // bounds removes it.
        TestPositionFailSafe();
        if (ground.grounded)
        {
            lastGrounded = Time.realtimeSinceStartup;
        }
        // Bots in the lobby get a "CPU" label; everyone else gets the online name label.
        if (GameManager.LobbyActive() && data && data.bot)
        {
            UpdateBotLobbyLabel();
        }
        else
        {
            UpdateText();
        }
        if (data != null && data.character != null)
        {
            if (UnityEngine.Application.isEditor)
            {
                gameObject.name = "Player_" + data.character.characterName;
                if (data.miniMe)
                {
                    gameObject.name += "_Jingus";
                }
            }

            UpdateDeathColliders();
            // The ammo display is left alone while the dry-fire animation plays.
            if (viewUtil && !viewUtil.ammoDryFiring)
            {
                viewUtil.UpdateAmmo(ammo);
            }
            UpdateCannonAngle();
            MoveParticles();
            // Remote copies stop here.
            if (NetworkManager.Online())
            {
                if (data == null || !data.photonView.isMine)
                {
                    return;
                }
            }

            UpdateDisconnect();
            UpdateStats();

            // The 0.1 s spawn delay matches the one in FixedUpdate.
            if (active && Time.timeScale > 0 && Time.time - spawntime >= .1)
            {
                HandleInput();
            }
            // An inactive tank is reset to sticky so it doesn't sit sliding during pauses or
            // countdowns.
            if (!_active)
                sticky = true;
            prevPos = transform.localPosition;
            if (canRegenerateHealth)
            {
                // Regen is settings.regenHealthRate per second while lightninged and a third of it
                // otherwise. Example: rate 0.3 gives 0.1 per second, so health 0.5 is full again
                // after 5 s.
                if (health < 1f)
                {
                    if (lightninged)
                        health += Time.deltaTime * settings.regenHealthRate;
                    else
                        health += Time.deltaTime * settings.regenHealthRate / 3f;
                }
                if (health > 1f)
                {
                    health = 1f;
                }
            }
        }
    }

    /// <summary>
    /// Online only: keeps the name label 2 units above the tank at z -1, upright, and tinted with
    /// the rank colour. Its scale eases to half on the win screen, to full during an arena
    /// countdown while alive, and to zero otherwise. Offline the label object is switched off.
    /// </summary>
    private void UpdateText()
    {
        if (NetworkManager.Online())
        {
            nameObject.transform.position = new Vector3(transform.position.x, transform.position.y + 2, -1);
            if (ModManager.ModActive(ModManager.Mod.Australia))
            {
                Camera cam = CameraController.GetCamera();
                // Australia mod mirrors the label through the camera centre: x' = 2·camX - x.
                // Example: camera at x 0, tank at 5 puts the label at -5.
                nameObject.transform.position = new Vector3(transform.position.x - (transform.position.x - cam.transform.position.x) * 2, transform.position.y - (transform.position.y - cam.transform.position.y) * 2, nameObject.transform.position.z);
            }
            nameObject.transform.rotation = Quaternion.identity;
            if (data)
                littleTriangle.color = data.GetRankColor();
            if (GameManager.IsOnWinScreen())
            {
                nameObject.transform.localScale = Vector3.Lerp(nameObject.transform.localScale, Vector3.one / 2, Time.deltaTime * 10);
            }
            else if (GameManager.instance.PlayingInArena() && !dead && GUIManager.instance.countdownActive)
            {
                nameObject.transform.localScale = Vector3.Lerp(nameObject.transform.localScale, Vector3.one, Time.deltaTime * 10);
            }
            else
            {
                nameObject.transform.localScale = Vector3.Lerp(nameObject.transform.localScale, Vector3.zero, Time.deltaTime * 10);
            }
            if (NetworkManager.Online() && data)
            {
                // An empty player name falls back to the character's name.
                if (data.playerName == string.Empty)
                {
                    nameText.text = data.character.characterName;
                }
                else
                {
                    nameText.text = data.playerName;
                }
            }
            else
            {
                if (nameText && data && data.character)
                {
                    nameText.text = data.character.characterName;
                }
            }
        }
        else
        {
            nameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The lobby label for bots reads "CPU" at three-quarter size, shrinking to nothing while the
    /// map screen is open.
    /// </summary>
    private void UpdateBotLobbyLabel()
    {
        if (GameManager.LobbyActive() && data.bot)
        {
            nameObject.SetActive(true);
            nameObject.transform.position = new Vector3(transform.position.x, transform.position.y + 2, -1);
            nameObject.transform.rotation = Quaternion.identity;
            if (MainMenuManager.currentScreen != MainMenuManager.Screens.maps)
            {
                nameObject.transform.localScale = Vector3.Lerp(nameObject.transform.localScale, Vector3.one * .75f, Time.deltaTime * 10);
            }
            else
            {
                nameObject.transform.localScale = Vector3.Lerp(nameObject.transform.localScale, Vector3.zero, Time.deltaTime * 10);
            }
            nameText.text = "CPU";
        }
    }

    /// <summary>
    /// Invincible tanks take no damage, but a lightning hit still shows the lightning owner and
    /// starts the proximity sound. The sound parameter is 1 - health, so health 0.25 gives 0.75.
    /// </summary>
    public void LoseHealth(float f, int owner, bool isLightning = false)
    {
        if (!invincible)
            health -= f;
        if (isLightning)
        {
            viewUtil.SetLightning(owner);
            teslaProx.getPlaybackState(out teslaProxState);
            if (teslaProxState != PLAYBACK_STATE.PLAYING)
                teslaProx.start();
            proxMod.setValue(1f - health);
        }
    }

    /// <summary>
    /// An invincible tank can be switched back to regenerating but not stopped from it. Ending a
    /// lightning hit clears the lightning visual and fades the sound using the playback state
    /// LoseHealth last stored.
    /// </summary>
    public void SetCanRegenerate(bool can, bool isLightning = false)
    {
        if (!invincible || can)
        {
            canRegenerateHealth = can;
            if (can)
            {
                if (isLightning)
                {
                    viewUtil.SetLightning(-1);
                    if (teslaProxState == PLAYBACK_STATE.PLAYING)
                        teslaProx.stop(STOP_MODE.ALLOWFADEOUT);
                }
            }
            // lightninged ends up true only for a lightning call that stops regeneration.
            lightninged = isLightning && !can;
        }
    }

    /// <summary>
    /// When a sticky, living tank rests on a physics object, it is moved by that object's motion
    /// this frame plus its own velocity × deltaTime, and rotated the same way. Kinematic platforms
    /// are measured against their stored last transform; dynamic ones by their velocity at the
    /// ground point × deltaTime.
    /// </summary>
    protected virtual void LateUpdate()
    {
        Vector3 localPos = transform.localPosition;
        if (localPos.z != zOffset)
        {
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, zOffset);
        }
        if (ground.raycastGroundPhysicsObject != null && ground.raycastGroundPhysicsObject.rb != null && sticky && !dead)
        {
            if (ground.raycastGroundPhysicsObject.rb.bodyType == RigidbodyType2D.Kinematic)
            {
                ground.deltaMovingPos = ground.raycastGroundPhysicsObject.transform.position - ground.lastMovingPos;
                ground.deltaMovingRot = ground.raycastGroundPhysicsObject.transform.eulerAngles.z - ground.lastMovingRot;
            }
            else
            {
                ground.deltaMovingPos = (Vector3)ground.raycastGroundPhysicsObject.rb.GetRelativePointVelocity(ground.raycastGroundPhysicsObject.transform.InverseTransformPoint(ground.groundPoint)) * Time.deltaTime;
                ground.deltaMovingRot = ground.raycastGroundPhysicsObject.rb.angularVelocity * Time.deltaTime;
            }
            // Wraps the rotation delta into -180..180. Example: last 359°, now 1° gives -358,
            // corrected to +2.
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
            transform.Translate(ground.deltaMovingPos + (Vector3)rb.velocity * Time.deltaTime, Space.World);
            transform.Rotate(0, 0, ground.deltaMovingRot + rb.angularVelocity * Time.deltaTime);
            ground.lastMovingPos = ground.raycastGroundPhysicsObject.transform.position;
            ground.lastMovingRot = ground.raycastGroundPhysicsObject.transform.eulerAngles.z;
        }
        // Reset at frame end so the next frame can accept one death again.
        killedThisFrame = false;

        // The standard high-frames timer restarts each time its delay has passed.
        if (!HIGH_FRAMES_MODE || Time.unscaledTime - HighFramesLastUpdated > HIGH_FRAMES_STANDARD_DELAY)
        {
            HighFramesLastUpdated = Time.unscaledTime;
        }
    }

    /// <summary>
    /// Only the reset is done here; airFrames is read elsewhere.
    /// </summary>
    protected void UpdateFrames()
    {
        if (ground.grounded)
        {
            airFrames = 0;
        }
    }

    public void SetTeam(int team)
    {
        data.team = team;
    }

    public void SetTeamColor(int team)
    {
        viewUtil.SetTeamColor(team);
    }

    public void RemoveTeamColor()
    {
        viewUtil.RemoveTeamColor();
    }

    /// <summary>
    /// Returns drive input along the tank's own right axis, in -1..1. Dead tanks or tanks without a
    /// view give 0, and remote copies give their synced tilt. After mapping, values beyond ±0.85
    /// snap to ±1 and values inside ±0.1 snap to 0. The super-spin tests compare against exactly
    /// ±1, so that snap is what lets them trigger.
    /// </summary>
    public float GetMoveX()
    {
        if (dead || !photonView)
        {
            return 0;
        }
        if (IsNonLocal())
        {
            return sync.xTilt;
        }
        bool tankRelative = SettingsData.GetBool("tankRelativeSetting");
        float inputX = 0;
        // Tank-relative setting: the horizontal axis is used as is, so on a wall "right" still
        // means the tank's forward.
        if (tankRelative)
        {
            inputX = data.controls.GetHorizontalAxis();
        }
        else
        {
            Vector2 totalInput = new Vector2(data.controls.GetHorizontalAxis(), data.controls.GetVerticalAxis());
            float tankRelativeRange = 75;
            // Stick direction within 75° of the tank's right counts as full forward with the
            // stick's magnitude, and within 75° of its left as full reverse. Between those cones
            // the projection onto the nearer side is used. Example: tank tilted 30° on a slope,
            // stick hard right (magnitude 1): 30° ≤ 75 gives 1. Flat tank, stick straight up: 90°
            // from both sides, so the projection is 0.
            if (Vector2.Angle(totalInput, transform.right) <= tankRelativeRange)
            {
                inputX = totalInput.magnitude;
            }
            else if (Vector2.Angle(totalInput, -transform.right) <= tankRelativeRange)
            {
                inputX = -totalInput.magnitude;
            }
            else if (Vector2.Angle(totalInput, transform.right) < Vector2.Angle(totalInput, -transform.right))
            {
                Vector3 xDir = Vector3.Project(totalInput, transform.right);
                inputX = xDir.magnitude;
            }
            else
            {
                inputX = -Vector3.Project(totalInput, -transform.right).magnitude;
            }
        }
        if (inputX > .85f)
            return 1;
        if (inputX < -.85f)
            return -1;
        if (inputX > -.1f && inputX < 0)
            return 0;
        if (inputX < .1f && inputX > 0)
            return 0;
        return inputX;
    }

    /// <summary>
    /// On ground or water with a working engine, this drives the tank and sets engine sound and
    /// exhaust. In the air, or with controls blocked, it applies spin torque from the raw
    /// horizontal axis instead. Flips are only started while the cannon's target angle is 0, i.e.
    /// not aiming.
    /// </summary>
    private void HandleInputFixed()
    {
        if ((ground.grounded || ground.floating) && !controlStun && !data.ModActive(ModManager.Mod.DeadEngine))
        {
            // Driving also needs sticky, not flipping, not mid-jump and not on the win screen;
            // otherwise the engine sound is silenced.
            if (IsSticky() && !flipping && !gravCancel && !GameManager.IsOnWinScreen())
            {
                float moveX = GetMoveX();
                float walkForceSetting = !data.ModActive(ModManager.Mod.FastTanks) ? settings.walkForce : settings.fastWalkForce;
                if (ground.raycastGroundPhysicsObject != null)
                {
                    // On a moving physics object only the plain walk force is applied, without the
                    // low-speed boost.
                    rb.AddForce(transform.right * walkForceSetting * moveX * Time.fixedDeltaTime);
                }
                else if (sticky)
                {
                    rb.AddForce(transform.right * walkForceSetting * moveX * Time.fixedDeltaTime);
                    Vector2 velocityFix = rb.velocity;
                    // Below fourWheelDriveMagnitudeThreshold, an extra multiple of the walk force
                    // (fast or normal multiplier) helps the tank start and climb.
                    if (velocityFix.magnitude < settings.fourWheelDriveMagnitudeThreshold)
                    {
                        if (ModManager.ModActive(ModManager.Mod.FastTanks))
                        {
                            rb.AddForce(transform.right * walkForceSetting * moveX * Time.fixedDeltaTime * settings.fourWheelDriveForceMultiplierFast);
                        }
                        else
                        {
                            rb.AddForce(transform.right * walkForceSetting * moveX * Time.fixedDeltaTime * settings.fourWheelDriveForceMultiplier);
                        }
                    }
                }
                else
                {
                    rb.AddForce(transform.right * Mathf.Max(0, settings.iceWalkForce - settings.iceWalkVelocityDampen * rb.velocity.magnitude * Mathf.Max(0, Vector3.Dot(rb.velocity.normalized, transform.right * moveX))) * moveX * Time.fixedDeltaTime);
                }
                // Exhaust particles above 30% drive input; the flag is synced so remote copies can
                // show the same.
                if (Mathf.Abs(moveX) > 0.3f)
                {
                    viewUtil.exhaustEmitter.Emit(2);
                    sync.exhaustEmitting = true;
                }
                else
                {
                    sync.exhaustEmitting = false;
                }
                tankMoveInstance.set3DAttributes(RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.localPosition)));
                SetEngineSound(Mathf.Abs(GetMoveX()));
            }
            else
            {
                SetEngineSound(0);
            }
            // Flipping needs input past flipMargin in either direction while the cannon isn't
            // raised for aiming.
            if(targetAngle == 0)
            {
                if (GetMoveX() > settings.flipMargin || GetMoveX() < -settings.flipMargin)
                {
                    TestFlipping();
                }
            }
        }
        else
        {
            SetEngineSound(0);
            if (targetAngle == 0)
            {
                if (GetMoveX() > settings.flipMargin || GetMoveX() < -settings.flipMargin)
                {
                    // With DeadEngine, flips can still be triggered even off the ground.
                    if (data.ModActive(ModManager.Mod.DeadEngine))
                    {
                        TestFlipping();
                    }
                }
            }
            if (!controlStun && CONTROL_STUN_ROTATE)
            {
                if ((!data.ModActive(ModManager.Mod.DeadEngine) || !flipping))
                {
                    // Negative sign: pushing right spins the tank clockwise. Grappling multiplies
                    // air torque by 8 so the tank can swing. On terrain or ground, the separate
                    // spinForceGround is used.
                    if (!touchingTerrain && !ground.grounded && !gravCancel)
                    {
                        if (IsGrappleActive())
                        {
                            rb.AddTorque(settings.spinForce * -data.controls.GetHorizontalAxis() * Time.fixedDeltaTime * 8);
                        }
                        else
                        {
                            rb.AddTorque(settings.spinForce * -data.controls.GetHorizontalAxis() * Time.fixedDeltaTime);
                        }
                    }
                    else
                    {
                        rb.AddTorque(settings.spinForceGround * -data.controls.GetHorizontalAxis() * Time.fixedDeltaTime);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets only the engine parameter that matches this character's ID (0..5); other IDs leave
    /// every parameter unchanged. Volume is multiplied by timeScale, so the engine goes quiet while
    /// paused and scales with slow motion.
    /// </summary>
    public void SetEngineSound(float volume)
    {
        if (!data || !data.character)
            return;
        volume *= Time.timeScale;
        if (data.character.characterID == 0)
        {
            nalaniEngineMod.setValue(volume);
        }
        else if (data.character.characterID == 1)
        {
            rohanEngineMod.setValue(volume);
        }
        else if (data.character.characterID == 2)
        {
            momoEngineMod.setValue(volume);
        }
        else if (data.character.characterID == 3)
        {
            wagnerEngineMod.setValue(volume);
        }
        else if (data.character.characterID == 4)
        {
            santiEngineMod.setValue(volume);
        }
        else if (data.character.characterID == 5)
        {
            goldEngineMod.setValue(volume);
        }
    }

    /// <summary>
    /// Shooting is read every active frame. Jumping is skipped while the lobby drop-in prompt
    /// consumes input, or once the scoreboard has finished.
    /// </summary>
    private void HandleInput()
    {
        TestShoot();
        if (!LobbyManager.instance || !LobbyManager.instance.TestDropIn(true))
        {
            if (!GUIManager.instance || !GUIManager.instance.GetScoreboard() || !GUIManager.instance.GetScoreboard().finished)
            {
                TestJump();
            }
        }
        TestSticky();
        TestHonk();
    }

    /// <summary>
    /// With SlideBoost on the ground, speed along the facing direction is raised to
    /// settings.slideBoost when it is at or below it, or when the tank moves more than 150° away
    /// from facing. Faster slides in the facing direction are kept as they are.
    /// </summary>
    void TestSlideBoost()
    {
        if (data.ModActive(ModManager.Mod.SlideBoost) && ground.grounded)
        {
            Vector2 slideDir = Flipped() ? -transform.right : transform.right;
            if (Vector3.Project(rb.velocity, slideDir).magnitude <= settings.slideBoost || Vector3.Angle(rb.velocity, slideDir) > 150)
            {
                rb.velocity = slideDir * settings.slideBoost;
            }
        }
    }

    /// <summary>
    /// Slide is held by input, a boop, the AlwaysSlipping mod, a stun, or ground tagged Slippery.
    /// Materials are swapped only on the sticky/sliding transition. Also drives the snow particles,
    /// the grapple trigger and the slippy tread sound.
    /// </summary>
    void TestSticky()
    {
        if (data.controls.SlideHeld() || booped || data.ModActive(ModManager.Mod.AlwaysSlipping) || controlStun || ground.terrainTag == slippery)
        {
            if (sticky)
            {
                for (int i = 0; i < wheelColliders.Length; i++)
                {
                    wheelColliders[i].sharedMaterial = frictionlessMaterial;
                }
            }
            // The slide boost fires on the press frame, or every frame with AlwaysSlipping.
            if (data.controls.SlidePressed() || data.ModActive(ModManager.Mod.AlwaysSlipping))
            {
                TestSlideBoost();
            }
            sticky = false;
        }
        else
        {
            if (!sticky)
            {
                for (int i = 0; i < wheelColliders.Length; i++)
                {
                    wheelColliders[i].sharedMaterial = frictionMaterial;
                }
            }
            sticky = true;
        }

        if (ground.terrainTag == slippery)
        {
            if (!viewUtil.particles.snowParticles.isPlaying)
            {
                viewUtil.particles.snowParticles.Play();
            }
        }
        else
        {
            viewUtil.particles.snowParticles.Stop();
        }

        // With Grapple, the slide button fires the grapple; releasing it is handled in TestJump.
        if (data.controls.SlidePressed() && data.ModActive(ModManager.Mod.Grapple))
        {
            Grapple();
        }

        if (!sticky && ground.grounded)
        {
            SlippyLoopIncrease();
        }
        else
        {
            SlippyLoopDecrease();
        }
    }

    /// <summary>
    /// The target is speed / 67, so 33.5 units/s gives 0.5. The current value climbs at 3 per
    /// second toward it and drops straight to it when above, so the sound fades in but cuts down at
    /// once.
    /// </summary>
    public void SlippyLoopIncrease()
    {
        slippyMod.getValue(out slippyLerp);
        slippyModTarget = GetVelocity().magnitude / 67;
        if (slippyLerp < slippyModTarget)
        {
            slippyLerp += 3 * Time.deltaTime;
            if (slippyLerp > slippyModTarget)
            {
                slippyLerp = slippyModTarget;
            }
        }
        else if (slippyLerp > slippyModTarget)
        {
            slippyLerp = slippyModTarget;
        }
        slippyLoop.set3DAttributes(RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.localPosition)));
        slippyMod.setValue(slippyLerp);
    }

    /// <summary>
    /// The value falls at 3 per second; 1 reaches 0 in about a third of a second. The 3D position
    /// is only refreshed while it is still above 0.
    /// </summary>
    public void SlippyLoopDecrease()
    {
        slippyMod.getValue(out slippyLerp);
        if (slippyLerp > 0)
        {
            slippyLoop.set3DAttributes(RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.localPosition)));
            slippyLerp -= 3 * Time.deltaTime;
        }
        slippyMod.setValue(slippyLerp);
    }

    /// <summary>
    /// Shell speed starts at shellVelocity. Once charge passes chargeTimeStart, it lerps to
    /// chargeShotVelocity over the charge window; Lerp clamps, so the speed tops out there.
    /// Example: start 0.2, end 1.2, charge 0.7 gives 50%. Recoil gets this charged speed; the shell
    /// also gets a momentum boost, a factor of 1 + momentumShotVelocityCurve(clamped dot-curve of
    /// cannon and motion × speed). Also toggles the cannon's edging animation as charge crosses the
    /// start.
    /// </summary>
    public void GetChargeVelocity(out float chargeVelocity, out float recoilVelocity)
    {
        chargeVelocity = settings.shellVelocity;
        if (chargeAmount >= settings.chargeTimeStart)
        {
            if (!viewUtil.cannonAnim.GetBool(edging))
            {
                viewUtil.cannonAnim.SetBool(edging, true);
            }
            float chargePercent = (chargeAmount - settings.chargeTimeStart) / (settings.chargeTimeEnd - settings.chargeTimeStart);
            chargeVelocity = Mathf.Lerp(settings.shellVelocity, settings.chargeShotVelocity, chargePercent);
            chargeVelocity = Mathf.Min(chargeVelocity, settings.chargeShotVelocity);
        }
        else
        {
            viewUtil.cannonAnim.SetBool(edging, false);
        }
        float velocityBoost = settings.momentumShotVelocityCurve.Evaluate(Mathf.Clamp01(settings.momentumShotDotCurve.Evaluate(Vector2.Dot(cannon.transform.up, rb.velocity.normalized))) * rb.velocity.magnitude) + 1;
        recoilVelocity = chargeVelocity;
        chargeVelocity = chargeVelocity * velocityBoost;
    }

    /// <summary>
    /// Reads fire input once per frame and turns it into aiming, charging and shots. On the ground,
    /// the shot fires on release, and charge only builds once the cannon has reached 90°. In the
    /// air, a press fires at once, a release after holding fires too, and charge builds while held.
    /// Stuns cancel the aim instead. Also draws the shot prediction arcs.
    /// </summary>
    public void TestShoot()
    {
        if (controlStun && CONTROL_STUN_SHOOT)
        {
            ResetAim();
            return;
        }
        float shootVel;
        float recoilVel;
        GetChargeVelocity(out shootVel, out recoilVel);

        // Full charge fires automatically, with charge fraction 1.
        if (chargeAmount >= settings.chargeTimeClimax)
        {
            ResetAim();
            Shoot(shootVel, recoilVel, 1f);
        }

        if (ground.grounded || ground.floating || GameManager.IsOnWinScreen())
        {
            // The press starts the hold. StartAiming is delayed by aimDelay, so a quick tap
            // releases before the cannon starts rising.
            if (data.controls.FirePressed())
            {
                fireHeld = true;
                Invoke("StartAiming", settings.aimDelay);
                firingPinInstance.set3DAttributes(RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
                firingPinInstance.start();
            }
            else if (!data.controls.FireHeld() && fireHeld && !fliplock && Time.time - lastShot > shootCooldown)
            {
                // Charge is captured before ResetAim zeroes it. Fraction example: climax 1.5 s,
                // released at 0.75 s gives 0.5.
                float usedChargeAmount = chargeAmount;
                ResetAim();
                firingPinInstance.getPlaybackState(out firingPinState);
                if (firingPinState == PLAYBACK_STATE.PLAYING)
                {
                    firingPinInstance.stop(STOP_MODE.ALLOWFADEOUT);
                }
                // With a PlayerEndgame component, releasing fire pops the champagne instead of
                // shooting.
                if (GetComponent<PlayerEndgame>() != null)
                {
                    PopChampy();
                }
                else
                {
                    Shoot(shootVel, recoilVel, usedChargeAmount / settings.chargeTimeClimax);
                }
            }
            // Exact 90 is reachable because AimUp clamps at 90 and MoveTowards lands on the
            // target.
            if (cannonAngle == 90)
            {
                if (data.controls.FireHeld())
                {
                    // The first charging frame makes a new charge-sound instance. Every path that
                    // ends charging stops and releases it, so each charge gets a fresh one.
                    if (chargeAmount == 0)
                    {
                        chargeSfxInstance = RuntimeManager.CreateInstance("event:/Charge_Shot");
                        chargeSfxInstance.start();
                    }
                    else
                    {
                        ChargeRumble();
                    }
                    chargeSfxInstance.set3DAttributes(RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
                    chargeAmount += Time.deltaTime;
                }
            }
            else if (chargeAmount != 0)
            {
                chargeAmount = 0;
                chargeSfxInstance.stop(STOP_MODE.ALLOWFADEOUT);
                chargeSfxInstance.release();
            }
        }
        else
        {
            firingPinInstance.getPlaybackState(out firingPinState);
            if (firingPinState == PLAYBACK_STATE.PLAYING)
            {
                firingPinInstance.stop(STOP_MODE.ALLOWFADEOUT);
            }
            // In the air, both a fresh press and releasing a held trigger fire, subject to the
            // cooldown.
            if (data.controls.FirePressed() || (!data.controls.FireHeld() && fireHeld))
            {
                if (Time.time - lastShot > shootCooldown)
                {
                    float usedChargeAmount = chargeAmount;
                    ResetAim();
                    Shoot(shootVel, recoilVel, usedChargeAmount / settings.chargeTimeClimax);
                }
            }
            else if (fireHeld)
            {
                if (chargeAmount == 0)
                {
                    chargeSfxInstance = RuntimeManager.CreateInstance("event:/Charge_Shot");
                    chargeSfxInstance.start();
                }
                else
                {
                    ChargeRumble();
                }
                chargeSfxInstance.set3DAttributes(RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
                chargeAmount += Time.deltaTime;
            }
            else if (chargeAmount != 0)
            {
                chargeAmount = 0;
                chargeSfxInstance.stop(STOP_MODE.ALLOWFADEOUT);
                chargeSfxInstance.release();
            }
        }
        // With DoubleShot, the arc is offset +12.5°, with a second arc at -12.5° (the angles
        // LaunchTwoShells uses). PhantomShells predicts with the shadow mask. Arcs show while fire
        // is held, with the ShotPredict mod or the character named by testy, and never on the win
        // screen.
        Vector2 predictShotDir = cannon.transform.up;
        bool doubleShotCondition = data.ModActive(ModManager.Mod.DoubleShot);
        if (doubleShotCondition)
        {
            predictShotDir = Quaternion.Euler(0, 0, 12.5f) * predictShotDir;
        }
        LayerMask mask = !data.ModActive(ModManager.Mod.PhantomShells) ? shotPredictMask : shadowPredictMask;
        viewUtil.predict.gameObject.SetActive(fireHeld && (data.ModActive(ModManager.Mod.ShotPredict) || data.character.characterName == testy) && !GameManager.IsOnWinScreen());
        viewUtil.predict2.gameObject.SetActive(viewUtil.predict.gameObject.activeInHierarchy && doubleShotCondition);
        if (viewUtil.predict.gameObject.activeInHierarchy)
        {
            Vector3[] positions = PhysPredict.PredictProjectile(viewUtil.shellSpawn.position, predictShotDir * shootVel, shell.GetComponent<Rigidbody2D>().gravityScale, 1.5f, mask, LaserActive());
            viewUtil.predict.positionCount = positions.Length;
            viewUtil.predict.SetPositions(positions);
        }
        if (doubleShotCondition && viewUtil.predict2.gameObject.activeInHierarchy)
        {
            Vector2 predictShotDir2 = Quaternion.Euler(0, 0, -12.5f) * cannon.transform.up;
            Vector3[] positions2 = PhysPredict.PredictProjectile(viewUtil.shellSpawn.position, predictShotDir2 * shootVel, shell.GetComponent<Rigidbody2D>().gravityScale, 1.5f, mask, LaserActive());
            viewUtil.predict2.positionCount = positions2.Length;
            viewUtil.predict2.SetPositions(positions2);
        }
    }

    /// <summary>
    /// Raises the target angle by aimSpeed × deltaTime up to 90. At 90, the firing-pin sound stops.
    /// </summary>
    public void AimUp()
    {
        if (targetAngle < 90)
        {
            targetAngle = Mathf.Min(targetAngle + settings.aimSpeed * Time.deltaTime, 90);
        }
        else
        {
            firingPinInstance.getPlaybackState(out firingPinState);
            if (firingPinState == PLAYBACK_STATE.PLAYING)
            {
                firingPinInstance.stop(STOP_MODE.ALLOWFADEOUT);
            }
            targetAngle = 90;
        }
    }

    /// <summary>
    /// Cancels the pending StartAiming, so a tap released before aimDelay never raises the cannon.
    /// Then clears charge and its sound instance.
    /// </summary>
    void ResetAim()
    {
        CancelInvoke("StartAiming");
        fireHeld = false;
        viewUtil.predict.gameObject.SetActive(false);
        aiming = false;
        if (chargeAmount != 0)
        {
            chargeAmount = 0;
            chargeSfxInstance.stop(STOP_MODE.ALLOWFADEOUT);
            chargeSfxInstance.release();
        }
        viewUtil.cannonAnim.SetBool(edging, false);
    }

    /// <summary>
    /// A jump counts as grounded within coyoteJumpTime after leaving the ground, but not within
    /// that time of the last press. Example at 0.1 s: running off a ledge and pressing 0.05 s later
    /// still hops; a second press right after does not.
    /// </summary>
    bool CanCoyoteJump()
    {
        return Time.realtimeSinceStartup - lastGrounded <= settings.coyoteJumpTime && Time.realtimeSinceStartup - lastHitJump > settings.coyoteJumpTime;
    }

    /// <summary>
    /// Real-time seconds of the last grounded jump press, read by CanCoyoteJump.
    /// </summary>
    float lastHitJump;
    /// <summary>
    /// On the ground (or coyote time) and not mid-jump, a press restarts the Jump coroutine, and
    /// any jetpacking stops. In the air, the Jetpack mod runs thrust while the button is held;
    /// otherwise a press spends a boost on a double jump. Grapple release also lives here so it
    /// works while stunned.
    /// </summary>
    void TestJump()
    {
        if (!controlStun)
        {
            if ((ground.grounded || ground.floating || CanCoyoteJump()) && !gravCancel)
            {
                if (data.controls.JumpPressed())
                {
                    lastHitJump = Time.realtimeSinceStartup;
                    if (!gravCancel)
                    {
                        bufferJump = false;
                        jumping = false;
                        StopCoroutine(Jump());
                        StartCoroutine(Jump());
                    }
                    else
                    {
                        bufferJump = true;
                    }
                }
                if (data.ModActive(ModManager.Mod.Jetpack) && jetpacking)
                {
                    viewUtil.SetJetpackEmitter(false);
                    DisableJetpacking();
                }
            }
            else if (data.ModActive(ModManager.Mod.Jetpack))
            {
                if (data.controls.JumpPressed())
                {
                    if (!jetpacking)
                    {
                        viewUtil.SetJetpackEmitter(true);
                        jetpacking = true;
                        jetpackSFX.set3DAttributes(RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
                        jetpackSfxParam.setValue(1);
                        jetpackSFX.start();
                    }
                }
                else if (!data.controls.JumpHeld() && jetpacking)
                {
                    viewUtil.SetJetpackEmitter(false);
                    DisableJetpacking();
                }
            }
            else if (data.controls.JumpPressed() && boosts > 0 && !gravCancel)
            {
                DoubleJump();
            }
        }
        if (data.ModActive(ModManager.Mod.Grapple))
        {
            // The grapple lets go as soon as the slide button is no longer held.
            if (grappleCoroutine != null || grappleStuck)
            {
                if (!data.controls.SlideHeld())
                {
                    ReleaseGrapple();
                }
            }
        }
    }

    public bool isJumping()
    {
        return jumping;
    }

    void TestHonk()
    {
        if (data.controls.HonkPressed() && GameManager.instance.PlayingInArena() && !data.emoteWheel.decidingEmote)
        {
            if (NetworkManager.Online())
            {
                photonView.RPC("HonkPrivate", PhotonTargets.All);
            }
            else
            {
                HonkPrivate();
            }
        }
    }

    /// <summary>
    /// Plays the honk on every client that receives it. A tank without data or character honks as
    /// character 1.
    /// </summary>
    [PunRPC]
    public void HonkPrivate()
    {
        int character = !data || !data.character ? 1 : data.character.characterID;
        viewUtil.anim.SetTrigger("honk");
        viewUtil.particles.musicNote.Emit(1);
        MusicManager.instance.characterHonk(character, transform.position);
    }

    void CheckForTaunt()
    {
        if (data.controls.HonkPressed())
        {
            viewUtil.anim.SetTrigger("taunt");
        }
    }

    public void StartAiming()
    {
        aiming = true;
    }

    /// <summary>
    /// Owner only. A one-off push into the ground, scaled by stickyGrav, mass,
    /// settings.enterGravityForce and how closely the ground normal lines up.
    /// </summary>
    public void EnterGravity()
    {
        if (!isMine)
        {
            return;
        }
        rb.AddForce(-transform.up * gravity * stickyGrav * rb.mass * Time.fixedDeltaTime * settings.enterGravityForce * ground.groundNormalDot);
    }

    /// <summary>
    /// Base sticky gravity for the engine mod (DeadEngine, FastTanks or normal), times the windmill
    /// multiplier while clinging to a windmill.
    /// </summary>
    public float stickyGrav
    {
        get
        {
            float windmillMod = !ground.glorpingOnWindmill ? 1 : ground.windmillGravMultiplier;
            float engineMod;
            if (data.ModActive(ModManager.Mod.DeadEngine))
            {
                engineMod = settings.stickyGravDeadEngine;
            }
            else if (data.ModActive(ModManager.Mod.FastTanks))
            {
                engineMod = settings.stickyGravFastEngine;
            }
            else
            {
                engineMod = settings.stickyGrav;
            }
            return engineMod*windmillMod;
        }
    }

    /// <summary>
    /// A floating online tank is pushed toward its own floor with the plain stickyGrav setting and
    /// no Unity gravity. Remote copies only get Unity gravity while desynced, i.e. running their
    /// own physics; otherwise interpolation moves them and gravity would fight it.
    /// </summary>
    void UpdateGravityNonLocal()
    {
        if (onlineZeroGrav && !GameManager.IsOnWinScreen())
        {
            rb.gravityScale = 0;
            rb.AddForce(-transform.up * gravity * settings.stickyGrav * rb.mass * Time.fixedDeltaTime);
        }
        else if (IsNonLocal())
        {
            if (sync.currentSyncMode == InterpolatedObject.SyncMode.desynced)
            {
                rb.gravityScale = settings.rigidGrav;
            }
            else
            {
                rb.gravityScale = 0;
            }
        }
    }

    #region physics

    /// <summary>
    /// Update gravity based on if the player is sticky or not
    /// </summary>
    protected void UpdateGravity()
    {
        // Picks gravity by state, in order: mid-jump or stunned; sticky on ground; sliding on
        // ground; in water; otherwise plain. Jetpacking then overrides the scale to 0.
        if (gravCancel)
        {
            rb.gravityScale = settings.rigidGrav;
        }
        else if (IsSticky() && ground.grounded && !gravCancel)
        {
            float modStickyGrav = stickyGrav;
            // On physics objects the push follows the ground normal so moving platforms hold the
            // tank. On static ground it follows the tank's down, weighted by groundNormalDot.
            if (ground.raycastGroundPhysicsObject != null)
            {
                rb.AddForce(-ground.groundNormal * gravity * modStickyGrav * rb.mass * Time.fixedDeltaTime);
            }
            else
            {
                rb.AddForce(-transform.up * gravity * modStickyGrav * rb.mass * Time.fixedDeltaTime * ground.groundNormalDot);
            }
            // Floating tanks keep their gravity scale so water buoyancy still works.
            if (!ground.floating)
            {
                rb.gravityScale = 0;
            }
        }
        else if (ground.grounded && !sticky && !ground.touchingWater && !booped && !controlStun)
        {
            // Scale blends from slipGravUp to slipGravDown by (1 + dot(direction of motion,
            // gravityDirection)) / 2. Straight down gives 1 (full slipGravDown), horizontal 0.5,
            // straight up 0.
            rb.gravityScale = Mathf.Lerp(settings.slipGravUp, settings.slipGravDown, (1 + Vector3.Dot(rb.velocity.normalized, gravityDirection)) * 0.5f);
            // Ground-closeness factor: 1 while the ground point is within 2 units, falling to 0.5
            // at 2.1 and 0 from 2.2. The second term adds pull for speed along the tank's right,
            // scaled by slideGravInertia.
            float closeToGround = Mathf.Max(0, 1 + Mathf.Min(0, 5 * (2 - Vector3.Distance(ground.groundPoint, transform.position))));
            rb.AddForce(-transform.up * gravity * settings.slideGravScale *
                        (closeToGround +
                        rb.velocity.magnitude * settings.slideGravInertia * Mathf.Abs(Vector3.Dot(rb.velocity.normalized, transform.right)))
                        * rb.mass * Time.fixedDeltaTime);
        }
        else if (ground.touchingWater && !ground.floating)
        {
            rb.gravityScale = settings.waterGrav;
        }
        else
        {
            rb.gravityScale = settings.rigidGrav;
        }
        if (jetpacking)
        {
            rb.gravityScale = 0;
        }
        gravityDirection = Vector2.down; //RESET FOR NEXT FRAME
    }

    /// <summary>
    /// Airborne cannons point straight up (90). Grounded ones rise while aiming and return to 0
    /// otherwise. The cannon turns at settings.cannonAngleChange while aiming and at
    /// cannonAngleChangeReset otherwise, so it snaps back fast. A flipped tank mirrors the angle as
    /// 180 - angle. The child's z rotation is that angle - 90, so 0 points along the tank's forward
    /// and 90 straight up.
    /// </summary>
    public void UpdateCannonAngle()
    {
        if (IsGrounded())
        {
            if (aiming)
            {
                AimUp();
            }
            else
            {
                targetAngle = 0;
            }
        }
        else
        {
            targetAngle = 90;
        }
        float useCannonAngleChange;
        if (IsGrounded() && aiming)
        {
            useCannonAngleChange = settings.cannonAngleChange;
        }
        else
        {
            useCannonAngleChange = cannonAngleChangeReset;
        }
        cannonAngle = Mathf.MoveTowards(cannonAngle, targetAngle, useCannonAngleChange * Time.deltaTime);
        cannonAngle %= 360;
        float moveCannonAngle = cannonAngle;
        if (Flipped())
        {
            moveCannonAngle = 180 - moveCannonAngle;
        }
        cannon.transform.localEulerAngles = new Vector3(0, 0, moveCannonAngle - 90);
    }

    /// <summary>
    /// Only after the level is initialized and while alive. Leaving failSafeDistance from the spawn
    /// point drops the player out in the lobby and deletes the tank elsewhere.
    /// </summary>
    private void TestPositionFailSafe()
    {
        if (!dead)
        {
            if (GameManager.instance.levelInitialized)
            {
                if (Vector3.Distance(transform.position, spawnPos) > failSafeDistance)
                {
                    if (LobbyManager.instance && data)
                    {
                        data.DropOut(true, false);
                    }
                    else
                    {
                        Delete();
                    }
                }
            }
        }
    }

    public float GetRealCannonAngle(float angle)
    {
        // Mirrors the cannon angle for a flipped tank, matching the rotation UpdateCannonAngle
        // applies.
        return !Flipped() ? cannonAngle : 180 - cannonAngle;
    }

    private bool NonLocalPhysicsActive()
    {
        // A remote copy running its own physics: online view, not owned, desynced sync mode, not
        // on the win screen.
        return photonView != null && !isMine && sync.currentSyncMode == InterpolatedObject.SyncMode.desynced && !GameManager.IsOnWinScreen();
    }

    /// <summary>
    /// Picks linear drag and runs the landing and spring counters. Remote desynced copies are held
    /// still. Mid-jump uses jumpDrag and refills both counters. Win screen has no drag. Airborne
    /// uses water or jetpack drag and refills both counters. Sliding, or flipping before landing
    /// settles, uses slip drag. A fresh landing runs the glomp settle. Otherwise drag depends on
    /// cornering. Angular drag is set last unless a super spin curve is running.
    /// </summary>
    public void UpdateDrag()
    {
        if (NonLocalPhysicsActive())
        {
            rb.drag = 0;
            rb.angularDrag = 0;
            rb.velocity = Vector3.zero;
            return;
        }
        if (gravCancel)
        {
            rb.drag = settings.jumpDrag;
            landingFrames = glompFrames;
            springingFrames = settings.maxSpringFrames;
        }
        else if (GameManager.IsOnWinScreen())
        {
            rb.drag = 0;
        }
        else if (!IsGrounded())
        {
            if (ground.touchingWater && !ground.floating)
            {
                rb.drag = settings.waterDrag;
            }
            else if (jetpacking)
            {
                rb.drag = settings.waterDrag;
            }
            else
            {
                rb.drag = 0;
            }
            springingFrames = settings.maxSpringFrames;
            landingFrames = glompFrames;
        }
        else if (IsGrounded() && (!sticky || (flipping && landingFrames == 0 && (ground.raycastGroundPhysicsObject == null || !ground.raycastGroundPhysicsObject.isConveyor))))
        {
            if (ground.touchingWater && !ground.floating)
            {
                rb.drag = settings.waterDragSlipping;
            }
            else if (IsSticky())
            {
                rb.drag = Mathf.Max(0, settings.iceDrag);
            }
            else
            {
                rb.drag = settings.slipDrag;
            }
            lastGlompVelocity = GetVelocityMagnitude();
            // While sliding, landingFrames stays full, so the glomp plays only after the tank
            // grips again; flipping doesn't reset it.
            if (!flipping)
            {
                landingFrames = glompFrames;
            }
            springingFrames--;
        }
        else if (IsGrounded() && landingFrames > 0)
        {
            // Keeps the largest pre-impact velocity seen during the landing as landSpringVelocity.
            if (landSpringVelocity.sqrMagnitude < rb.velocity.sqrMagnitude )
            {
                landSpringVelocity = VelocityQuickMaffs();
            }
            springingFrames--;
            // Counting down waits until the tank is flush enough with the ground (glompFlushWait).
            // Each counted step halves velocity, and the last one cuts it to 10% and plays the
            // glomp. Example with 3 landing frames: 0.5, 0.5, then 0.1, leaving 2.5% of the speed.
            if (ground.groundNormalDot >= settings.glompFlushWait)
            {
                landingFrames--;
                if (landingFrames > 0 && data.mine)
                {
                    rb.velocity = rb.velocity / 2;
                }
                else if (data.mine)
                {
                    rb.velocity = rb.velocity * 0.1f;
                    viewUtil.GlompFX(ground.groundNormal, lastGlompVelocity);
                    unlockSticky();
                    if (NetworkManager.Online())
                    {
                        // Online, the settled position is snapped and the glomp effect is sent to
                        // other clients.
                        sync.Snap();
                        sync.photonView.RPC("Glomp", PhotonTargets.Others, ground.groundNormal, lastGlompVelocity);
                    }

                    if (data.bot)
                    {
                        data.GetComponentInChildren<BotBrain>().OnLand(true);
                    }
                }
            }

        }
        else
        {
            springingFrames--;
            float baseDrag = 0;
            if (ground.touchingWater && !ground.floating)
            {
                baseDrag = settings.waterDragGrounded;
            }
            else
            {
                baseDrag = settings.defaultDrag;
            }
            // When spin direction matches the sign of motion along the tank's right, the internal
            // corner drag lowers drag in proportion to spin speed; otherwise the external one
            // raises it. The result is eased in by cornerDragLerp instead of set outright.
            if ((rb.angularVelocity > 0) == (Vector3.Dot(rb.velocity, transform.right) > 0))
            {
                baseDrag -= GetCornerDrag(false) * Mathf.Abs(rb.angularVelocity);
            }
            else
            {
                baseDrag += GetCornerDrag(true) * Mathf.Abs(rb.angularVelocity);
            }
            rb.drag = Mathf.Lerp(rb.drag, baseDrag, settings.cornerDragLerp);
        }

        if (!superSpinning)
        {
            rb.angularDrag = GetAngularDrag();
        }
    }

    /// <summary>
    /// Corner drag coefficient: external or internal, with FastTanks variants of each.
    /// </summary>
    public float GetCornerDrag(bool external)
    {
        if (external)
        {
            if (data.ModActive(ModManager.Mod.FastTanks))
            {
                return settings.cornerDragExternalFastEngine;
            }
            return settings.cornerDragExternal;
        }
        if (data.ModActive(ModManager.Mod.FastTanks))
        {
            return settings.cornerDragInternalFastEngine;
        }
        return settings.cornerDragInternal;
    }


    void UpdateDragOnline()
    {
        if (!isMine && sync.currentSyncMode == InterpolatedObject.SyncMode.desynced)
        {
            rb.drag = 0;
            rb.angularDrag = 0;
        }
    }

    float GetVelocityMagnitude()
    {
        return rb.velocity.magnitude;
    }

    /// <summary>
    /// Adds per-frame stats: slide time and distance while grounded and sliding, ground time while
    /// grounded and sticky, and air time, rotation and hang time while neither grounded nor
    /// touching terrain. Hang time resets on ground, terrain or water contact.
    /// </summary>
    void UpdateStats()
    {
        if (ground.grounded)
        {
            if (!sticky)
            {
                data.stats[PlayerData.Stat.slideTime] += Time.deltaTime;
                data.stats[PlayerData.Stat.slideDist] += Vector2.Distance(prevPos, transform.localPosition);
            }
            else
            {
                data.stats[PlayerData.Stat.groundTime] += Time.deltaTime;
            }
        }
        if (!ground.grounded && !touchingTerrain)
        {
            data.stats[PlayerData.Stat.airTime] += Time.deltaTime;
            data.stats[PlayerData.Stat.rotation] += Vector2.Angle(transform.up, prevUp);
            hangTime += Time.deltaTime;
            // The longest hang time is raised while the stretch is still running, not at landing.
            if (hangTime >= data.stats[PlayerData.Stat.longestHangtime])
            {
                data.stats[PlayerData.Stat.longestHangtime] = hangTime;
            }
        }
        else if (ground.grounded || touchingTerrain || ground.touchingWater)
        {
            hangTime = 0;
        }
        prevPos = transform.localPosition;
        prevUp = transform.up;
    }

    /// <summary>
    /// Soft spin cap: beyond ±maxSpin, each step lerps back by 30 × fixedDeltaTime. At 0.02 s steps
    /// that removes 60% of the excess; maxSpin 1000 and spin 1500 gives 1200.
    /// </summary>
    protected void UpdateAngularVelocity()
    {
        if (rb.angularVelocity > settings.maxSpin)
        {
            rb.angularVelocity = Mathf.Lerp(rb.angularVelocity, settings.maxSpin, 30 * Time.fixedDeltaTime);
        }
        else if (rb.angularVelocity < -settings.maxSpin)
        {
            rb.angularVelocity = Mathf.Lerp(rb.angularVelocity, -settings.maxSpin, 30 * Time.fixedDeltaTime);
        }
    }

    /// <summary>
    /// Ethereal tanks keep their current layer. Frozen tanks go to layer 18. Otherwise the no-clip
    /// layer is used while grounded, sliding, at or above noClipMinVel and with nothing on top, and
    /// the clip layer in every other case. Squared speeds avoid a square root.
    /// </summary>
    protected void UpdateClipping()
    {
        if(ethereal)
        {
            return;
        }
        if (frozen)
        {
            gameObject.layer = 18;
        }
        else
        {
            bool activeClip = ground.grounded && !sticky && rb.velocity.sqrMagnitude >= Mathf.Pow(settings.noClipMinVel, 2) && !top.touching;
            gameObject.layer = activeClip ? noClipLayer : clipLayer;
        }
    }
    #endregion

    public void ToggleSticky()
    {
        sticky = !sticky;
    }

    /// <summary>
    /// Endless reload loop. While active and unpaused, each missing round takes reloadTime (scaled
    /// time) and then adds one. reloadTime is read each pass, so ActivateMods changes apply to the
    /// next round.
    /// </summary>
    IEnumerator reload()
    {
        bool initDelay = false;
        while (true)
        {
            if (active && Time.timeScale > 0)
            {
                if (initDelay)
                {
                    yield return new WaitForSeconds(1);
                    initDelay = false;
                }
                if (ammo < maxAmmo)
                {
                    yield return new WaitForSeconds(reloadTime);
                    incrementAmmo();
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Clamped to maxAmmo, so catching a shell with a full magazine only plays the sound.
    /// </summary>
    void incrementAmmo()
    {
        ammo = Mathf.Min(ammo + 1, maxAmmo);
        RuntimeManager.PlayOneShot("event:/Reload", MusicManager.instance.normalizeSoundPosition(transform.position));
    }

    /// <summary>
    /// Runs on every client. Only the first call per cork restock launches it, with a bigger shake
    /// when the endgame manager exists.
    /// </summary>
    [PunRPC]
    void Champy(float velocity)
    {
        if (champagneActive)
        {
            if (!shotCork)
            {
                viewUtil.Champagne((Vector2)cannon.transform.up * velocity);
                shotCork = true;
                if (EndgameManager.instance != null)
                {
                    ShakeManager.instance.Shake(1.5f);
                }
                else
                {
                    ShakeManager.instance.Shake(.4f);
                }
                RuntimeManager.PlayOneShot("event:/Champagne_Cork");
            }
        }
    }

    /// <summary>
    /// Lasers replace shells with the Snipers mod or for a data flagged as cheater.
    /// </summary>
    public bool LaserActive()
    {
        return data.ModActive(ModManager.Mod.Snipers) || data.cheater;
    }

    /// <summary>
    /// Takes the first case that applies: an unfired champagne cork, a real shot while ammo
    /// remains, a cough shot right after running dry with CoughShot, otherwise a dry fire that
    /// counts as spam. Shot timing is recorded in every case, so dry fires also respect the
    /// cooldown.
    /// </summary>
    void Shoot(float velocity, float recoilVelocity, float charge = 0)
    {
        lastShot = Time.time;
        if (champagneActive && !shotCork)
        {
            if (NetworkManager.Online())
            {
                photonView.RPC("Champy", PhotonTargets.All, velocity);
            }
            else
            {
                Champy(velocity);
            }
            Recoil(recoilVelocity);
        }
        else if (ammo > 0)
        {
            ammo--;
            blankAmmo = true;

            // The counter grows only when a shot comes within 1 unit of the last one. The stat is
            // counted from the third repeat, i.e. the fourth shot fired in one spot.
            if (Vector3.Distance(lastShotPos, transform.position) < 1f)
            {
                campingShots++;
                if (campingShots >= 3)
                {
                    data.stats[PlayerData.Stat.campingShots] += 1f;
                }
            }
            else
            {
                campingShots = 0;
            }
            lastShotPos = transform.position;
            if (LaserActive())
            {
                // Spooky lasers are offline only; online they are ordinary lasers.
                bool spooky = data.ModActive(ModManager.Mod.SpookyShells) && !NetworkManager.Online();
                if (data.ModActive(ModManager.Mod.DoubleShot))
                {
                    // Double-shot lasers fan ±10°; double shells use ±12.5° in LaunchTwoShells.
                    StartCoroutine(Snipe(charge, shellSpawn.transform.position, Quaternion.Euler(0, 0, -10) * cannon.transform.up, spooky));
                    StartCoroutine(Snipe(charge, shellSpawn.transform.position, Quaternion.Euler(0, 0, 10) * cannon.transform.up, spooky));
                }
                else
                {
                    StartCoroutine(Snipe(charge, shellSpawn.transform.position, cannon.transform.up, spooky));
                }
            }
            else if (!data.ModActive(ModManager.Mod.NoShells))
            {
                // Any nonzero charge marks the shell as charged.
                bool chargeShot = charge > 0;
                if (data.ModActive(ModManager.Mod.DoubleShot))
                {
                    LaunchTwoShells(velocity, chargeShot);
                }
                else
                {
                    LaunchShell(velocity, chargeShot);
                }
            }
            ShootEffects(0);

            // Firing in the air with Shatters turns the tank into a meteor for meteorTime.
            if (!ground.grounded && data.ModActive(ModManager.Mod.Shatters))
            {
                Meteor();
            }
            Recoil(recoilVelocity);
        }
        else if (blankAmmo && data.ModActive(ModManager.Mod.CoughShot))
        {
            CoughShot();
        }
        else
        {
            ShootEffects(1);
            data.stats[PlayerData.Stat.spam] += 1f;
        }
    }

    /// <summary>
    /// Fires an ordinary laser from an arbitrary point, for example a spooky shell's position.
    /// </summary>
    public void SpookySnipe(Vector3 spawnPos, Vector3 spawnDir, float charge)
    {
        StartCoroutine(Snipe(charge, spawnPos, spawnDir, false));
    }

    /// <summary>
    /// Receiving side of a laser shot. Among the hit list, the first player whose view this client
    /// owns becomes the victim. The beam is re-traced from this client's shell spawn to the sent
    /// end point. If that trace misses the victim because positions differ between clients, the
    /// beam is aimed straight at the victim instead. The beam then plays as a normal laser.
    /// </summary>
    [PunRPC]
    void SnipeOnline(float charge, Vector3 endPoint, byte[] playersHit)
    {
        Player victim = null;
        foreach (byte id in playersHit)
        {
            PlayerData dataHit = GameManager.instance.GetPlayer(id);
            if (dataHit && dataHit.player && dataHit.player.photonView.isMine)
            {
                victim = dataHit.player;
                break;
            }
        }
        Vector3 spawnPos = shellSpawn.transform.position;
        Vector3 spawnDir = (endPoint - spawnPos).normalized;
        RaycastHit2D[] hits = Physics2D.CircleCastAll(spawnPos, GetLaserSize(charge), spawnDir, Vector3.Distance(spawnPos, endPoint));
        bool victimShot = false;
        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i].rigidbody != null)
            {
                Player p = hits[i].rigidbody.GetComponent<Player>();
                if (victim != null && p == victim)
                {
                    victimShot = true;
                    break;
                }
            }
        }
        if (victim != null && !victimShot)
        {
            spawnDir = (victim.transform.position - spawnPos).normalized;
        }
        StartCoroutine(Snipe(charge, spawnPos, spawnDir, false));
    }

    /// <summary>
    /// Radius 0.4, or 1.6 with BigShells, plus the charge fraction. Example: charge 0.5 with normal
    /// shells gives 0.9.
    /// </summary>
    public float GetLaserSize(float charge)
    {
        float size = .4f;
        if (data.ModActive(ModManager.Mod.BigShells))
        {
            size = 1.6f;
        }
        size += charge;
        return size;
    }

    /// <summary>
    /// Draws a laser that can reflect off terrain. Bounce mods give 1, 2 or 6 extra segments, since
    /// the loop runs while bounces ≥ 0. Each segment raycasts terrain; on the owning client it then
    /// circle-casts players along it, stops early on blocking hits and reports hit remote players
    /// by RPC. A segment that finds no terrain, or a spooky one, is the last. Otherwise the
    /// direction reflects about the hit normal and the next segment starts from the hit point one
    /// physics step later.
    /// </summary>
    IEnumerator Snipe(float charge, Vector3 spawnPos, Vector3 spawnDir, bool spooky)
    {
        int bounces = 0;
        if (data.ModActive(ModManager.Mod.BouncyShells))
        {
            bounces = 1;
        }
        else if (data.ModActive(ModManager.Mod.BouncierShells))
        {
            bounces = 2;
        }
        else if (data.ModActive(ModManager.Mod.Lobbers))
        {
            bounces = 6;
        }
        Vector3 startPos = spawnPos;
        Vector3 endPos = Vector3.zero;
        Vector3 dir = spawnDir;
        Vector3 normal = Vector3.zero;
        bool firstShot = true;
        float size = GetLaserSize(charge);
        while (bounces >= 0)
        {
            // The ray starts 0.1 units ahead so a reflected segment doesn't re-hit the surface it
            // leaves.
            RaycastHit2D terrainHit = Physics2D.Raycast(startPos + dir * .1f, dir, 200, laserLayer);
            if (terrainHit.collider == null || spooky || data.ModActive(ModManager.Mod.PhantomShells))
            {
                // No terrain, spooky or phantom: the segment runs 100 units.
                endPos = startPos + dir.normalized * 100;
            }
            else
            {
                endPos = terrainHit.point;
                // Physics objects hit by the beam get a force push, on the owning client only.
                if(terrainHit.rigidbody != null && isMine)
                {
                    Debug.Log("LASER HIT PHYSICS OBJECT.");
                    PhysicsObject po = terrainHit.rigidbody.GetComponent<PhysicsObject>();
                    if (po)
                    {
                        Debug.Log("LASER EXPLOSION FORCE.");
                        po.GenericForce(endPos, -dir, data.playerNum);
                    }
                }
                normal = terrainHit.normal;
            }
            GameObject newlaser = Instantiate(laser, transform.position, Quaternion.identity);
            Laser laserScript = newlaser.GetComponent<Laser>();
            laserScript.InitLaser(data, data.ModActive(ModManager.Mod.BigShells), size, spooky, charge, firstShot);
            if (!spooky && isMine)
            {
                RaycastHit2D[] circlecast = Physics2D.CircleCastAll(startPos, size, dir, Vector3.Distance(startPos, endPos));
                List<byte> charactersHit = new List<byte>();
                for (int i = 0; i < circlecast.Length; i++)
                {
                    // Only results 1 and 2 matter here, and only for hits with a rigidbody. Result
                    // 2 ends the segment at that point.
                    int hitResult = laserScript.CheckLaserHit(data, circlecast[i], dir);
                    if (hitResult == 1 || hitResult == 2)
                    {
                        Player p = null;
                        if (circlecast[i].rigidbody != null)
                        {
                            p = circlecast[i].rigidbody.GetComponent<Player>();
                        }
                        else
                        {
                            continue;
                        }
                        if (p)
                        {
                            // Remote-owned players go into the list sent to other clients, so each
                            // owner can resolve its own hit.
                            if (NetworkManager.Online() && !p.photonView.isMine)
                            {
                                charactersHit.Add((byte)p.data.playerNum);
                            }
                        }
                        if (hitResult == 2)
                        {
                            endPos = circlecast[i].point;
                            normal = circlecast[i].normal;
                            break;
                        }
                        else if (p)
                        {
                            // Invincible players, or any player with StickyShells, stop the beam
                            // at them. The shooter itself is skipped on the first segment and on
                            // later ones unless Suicides is on.
                            if (p != this || (!firstShot && data.ModActive(ModManager.Mod.Suicides)))
                            {
                                if (p.invincible || data.ModActive(ModManager.Mod.StickyShells))
                                {
                                    endPos = circlecast[i].point;
                                    normal = circlecast[i].normal;
                                    break;
                                }
                            }
                        }
                    }
                }
                byte[] sendData = charactersHit.ToArray();
                if (NetworkManager.Online() && photonView.isMine)
                {
                    photonView.RPC("SnipeOnline", PhotonTargets.Others, charge, endPos, sendData);
                }
                ParticleManager.instance.spawnBumpSpark(endPos, 20);
                // StickyShells leaves a zero-speed shell at the beam's end.
                if (data.ModActive(ModManager.Mod.StickyShells))
                {
                    LaunchShell(0, endPos, cannon.transform.up);
                }
            }
            if (firstShot)
            {
                RuntimeManager.PlayOneShot("event:/Laser", MusicManager.instance.normalizeSoundPosition(transform.position));
            }
            else
            {
                RuntimeManager.PlayOneShot("event:/Laser_Bounce", MusicManager.instance.normalizeSoundPosition(transform.position));
            }
            laserScript.StartLaser(startPos, endPos, data.GetCaptain().character.hdrColor);
            if (terrainHit.collider == null || spooky)
            {
                break;
            }
            // Reflects the actual segment direction about the last stored normal.
            dir = Vector2.Reflect(((Vector2)endPos - (Vector2)startPos).normalized, normal);
            startPos = terrainHit.point;
            firstShot = false;
            bounces--;
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Only for an enabled, non-keyboard, non-bot controller; both motors get the same intensity.
    /// </summary>
    public void Rumble(float intensity, float time)
    {
        if (rumblerEnabled && data && data.controller != null && !data.IsKeyboard() && !data.bot)
        {
            data.controller.SetVibration(0, intensity, time);
            data.controller.SetVibration(1, intensity, time);
        }
    }

    public void BounceRumble(float intensity)
    {
        Rumble(settings.r_bounceIntensity * intensity, settings.r_bounceTime);
    }
    public void GrappleRumble()
    {
        Rumble(settings.r_grappleIntensity, settings.r_grappleTime);
    }
    public void ChargeRumble()
    {
        // Lasts one frame, so the rumble stops as soon as charging stops renewing it.
        Rumble(settings.r_chargeIntensity, Time.deltaTime);
    }
    public void ItemRumble()
    {
        Rumble(settings.r_itemIntensity, settings.r_itemTime);
    }
    public void DeathRumble()
    {
        Rumble(settings.r_deathIntensity, settings.r_deathTime);
    }
    public void ShootRumble()
    {
        Rumble(settings.r_shootIntensity, settings.r_shootTime);
    }
    public void CurveRumble()
    {
        Rumble(settings.r_curveIntensity, settings.r_shootTime);
    }
    public void BoopRumble()
    {
        Rumble(settings.r_boopIntensity, settings.r_boopTime);
    }
    public void KillRumble()
    {
        Rumble(settings.r_killIntensity, settings.r_killTime);
    }
    public void SquanchRumble()
    {
        Rumble(settings.r_squanchIntensity, settings.r_squanchTime);
    }
    void StopRumble()
    {
        if (data.controller != null)
        {
            data.controller.StopVibration();
        }
    }

    /// <summary>
    /// Offline, every tank counts as owned.
    /// </summary>
    public bool isMine
    {
        get
        {
            return !NetworkManager.Online() || photonView.isMine;
        }
    }
    /// <summary>
    /// CancelInvoke first, so a second meteor restarts the timer instead of ending early.
    /// </summary>
    void Meteor()
    {
        ShootEffects(4);
        meteoring = true;
        CancelInvoke("EndMeteor");
        Invoke("EndMeteor", settings.meteorTime);
    }

    void EndMeteor()
    {
        meteoring = false;
    }

    /// <summary>
    /// Restores the velocity recorded at the start of the step and clears spin. Particles use the
    /// other player's team colour, or colour 2 when that player can't be found.
    /// </summary>
    [PunRPC]
    public void MeteorHit(int player, Vector3 point)
    {
        VelocityReset();
        PlayerData other = GameManager.instance.GetPlayer(player);
        if (other)
        {
            int color = other.GetTeamID();
            viewUtil.MeteorParticles(color, point);
        }
        else
        {
            viewUtil.MeteorParticles(2, point);
        }
        RuntimeManager.PlayOneShot("event:/Meteor_Smash", MusicManager.instance.normalizeSoundPosition(point));
    }
    public void RespawnEffects()
    {
        if (!NetworkManager.Online())
        {
            RespawnEffectsPrivate();
        }
        else
        {
            photonView.RPC("RespawnEffectsPrivate", PhotonTargets.All);
        }
    }
    [PunRPC]
    void RespawnEffectsPrivate()
    {
        // The character ID indexes the lobby hover-sound array.
        RuntimeManager.PlayOneShot(LobbyPanel.mouseOverPathArray[data.character.characterID], MusicManager.instance.normalizeSoundPosition(transform.position));
        RuntimeManager.PlayOneShot("event:/DeathMatch_SpawnIn", MusicManager.instance.normalizeSoundPosition(transform.position));
        ParticleManager.instance.SpawnConfetti(data.GetTeamID(), transform.position);
    }

    /// <summary>
    /// Effect codes: 0 shot, 1 dry fire, 2 cough shot, 3 grapple fire, 4 air meteor.
    /// </summary>
    void ShootEffects(byte type)
    {
        if (!NetworkManager.Online())
        {
            ShootEffectsPrivate(type);
        }
        else
        {
            photonView.RPC("ShootEffectsPrivate", PhotonTargets.All, type);
        }
    }

    [PunRPC]
    public void ShootEffectsPrivate(byte type)
    {
        // Exits early when the view parts are gone, e.g. after the view was destroyed.
        if (!viewUtil.cannonAnim){ return; }
        if (!viewUtil.smokingGunEmitter) { return; }
        viewUtil.cannonAnim.SetTrigger("shoot");
        switch (type)
        {
            case 0:
                viewUtil.Shoot();
                ParticleManager.instance.shoot(viewUtil.smokingGunEmitter.transform.position, cannon.transform.up, viewUtil.sparksEmitter, false);

                RuntimeManager.PlayOneShot("event:/Fire", MusicManager.instance.normalizeSoundPosition(transform.position));
                break;
            case 1:
                RuntimeManager.PlayOneShot("event:/Dryfire", MusicManager.instance.normalizeSoundPosition(transform.position));
                viewUtil.ShootDryFire();
                break;
            case 2:
                ParticleManager.instance.shootBlank(viewUtil.smokingGunEmitter.transform.position, cannon.transform.up);
                RuntimeManager.PlayOneShot("event:/Cough_Shot", MusicManager.instance.normalizeSoundPosition(transform.position));
                break;
            case 3:
                viewUtil.Shoot();
                ParticleManager.instance.shoot(viewUtil.smokingGunEmitter.transform.position, cannon.transform.up, viewUtil.sparksEmitter, false);
                RuntimeManager.PlayOneShot("event:/Cough_Shot", MusicManager.instance.normalizeSoundPosition(transform.position));
                break;
            case 4:
                viewUtil.SpawnAirMeteor();
                break;
        }

    }

    /// <summary>
    /// recoilPower = min(speed, shellVelocity × maxChargeShotRecoil) / shellVelocity. Example:
    /// shellVelocity 40, cap 2, charged speed 60 gives 1.5. On the ground, spin is killed and the
    /// kick depends on sticky or sliding, any physics object or windmill underneath is pushed back,
    /// and a super-flip window opens. In the air, a super spin is tried and a momentum-keeping kick
    /// is applied.
    /// </summary>
    void Recoil(float velocity)
    {
        float recoilPower = Mathf.Min(velocity, settings.shellVelocity * settings.maxChargeShotRecoil) / settings.shellVelocity;
        if (ground.grounded || ground.floating)
        {
            Vector3 recoil = -cannon.transform.up;
            recoil.Normalize();
            rb.angularVelocity = 0;
            if (sticky)
            {
                // Sticky tanks lose their motion and get a fixed backward kick, so grounded shots
                // feel the same at any speed.
                rb.velocity = Vector2.zero;
                rb.AddForce((Vector2)recoil * settings.recoilForce * recoilPower);
            }
            else
            {
                if (rb.velocity.magnitude > 10)
                {
                    if (Vector3.Dot(recoil, rb.velocity.normalized) > 0)
                    {
                        // Kick along the slide: the factor blends from small (fast) to big (slow)
                        // via clamp(slideVelThreshold / (0.1 + speed)).
                        rb.AddForce((Vector2)recoil * Mathf.Lerp(settings.recoilForceSlideSmall, settings.recoilForceSlideBig, Mathf.Clamp01(settings.slideVelThreshold / (.1f + rb.velocity.magnitude))) * recoilPower);
                    }
                    else
                    {
                        // Kick against the slide, or below 10 units/s: (2 - that clamp) × big.
                        // Example: threshold 20 at speed 40 gives 1.5 × big, so faster slides
                        // brake harder.
                        rb.AddForce((Vector2)recoil * (2 - Mathf.Clamp01(settings.slideVelThreshold / (.1f + rb.velocity.magnitude))) * settings.recoilForceSlideBig * recoilPower);
                    }
                }
                else
                {
                    rb.AddForce((Vector2)recoil * (2 - Mathf.Clamp01(settings.slideVelThreshold / (.1f + rb.velocity.magnitude))) * settings.recoilForceSlideBig * recoilPower);
                }
            }
            if (ground.raycastGroundPhysicsObject != null && ground.raycastGroundPhysicsObject.rb != null)
            {
                // The pushed object gets a factor clamped to 0.5..1, based on how much the recoil
                // points into the ground.
                ground.raycastGroundPhysicsObject.ClingShotRecoil(recoil, Mathf.Clamp(Vector3.Dot(-transform.up, recoil), 0.5f, 1f), transform.position, data.playerNum, recoilPower);
            }
            if(ground.windmill)
            {
                ground.windmill.ClingShotRecoil(recoil, Mathf.Clamp(Vector3.Dot(-transform.up, recoil), 0.5f, 1f), transform.position, data.playerNum, recoilPower);
            }
            StartCoroutine(TestSuperFlip());
        }
        else
        {
            StartCoroutine(TestSuperSpin(false, settings.superSpinAirJumpForce));
            AddForceProjected(-cannon.transform.up, settings.shootForce * recoilPower);
        }
    }

    /// <summary>
    /// One pop at a fixed speed of 20 if a round is left, then ammo is emptied. The pop counters
    /// and achievements increase even with no round.
    /// </summary>
    void PopChampy()
    {
        if (ammo >= 1)
        {
            Shoot(20, 20);
            ammo = 0;
        }
        SaveData.ChangeValue("popOffs", 1);
        AchievementManager.instance.IncrementAchievement("Popoff Pauper", 1);
        AchievementManager.instance.IncrementAchievement("Popoff Prince", 1, false);
    }

    public void LaunchShell(float velocity, bool chargeShot = false)
    {
        LaunchShell(velocity, shellSpawn.transform.position, cannon.transform.up, chargeShot);
    }

    /// <summary>
    /// The first shell leaves at +12.5°. The second follows one physics step later at -12.5°, and
    /// the two are linked as sisters.
    /// </summary>
    public void LaunchTwoShells(float velocity, bool chargeShot = false)
    {
        GameObject firstShell = LaunchShell(velocity, shellSpawn.transform.position, Quaternion.Euler(0, 0, 12.5f) * cannon.transform.up, chargeShot);
        StartCoroutine(LaunchSecondShell(velocity, firstShell, chargeShot));
    }

    IEnumerator LaunchSecondShell(float velocity, GameObject firstShell, bool chargeShot = false)
    {
        yield return new WaitForFixedUpdate();
        ShellScript secondShell = LaunchShell(velocity, shellSpawn.transform.position, Quaternion.Euler(0, 0, -12.5f) * cannon.transform.up, chargeShot).GetComponent<ShellScript>();
        ShellScript fs = firstShell.GetComponent<ShellScript>();
        secondShell.sister = fs;
        fs.sister = secondShell;
    }
    /// <summary>
    /// Spawns and launches one shell at pos along dir with the given speed. After an airborne stick
    /// flick, the shell curves by the rounded drive input (-1, 0 or 1). Offline, the shell is
    /// instantiated and its owner and curvature set directly. Online, PhotonNetwork.Instantiate
    /// carries player number and curvature in its instantiation data. Returns the shell object.
    /// </summary>
    public GameObject LaunchShell(float velocity, Vector3 pos, Vector2 dir, bool chargeShot = false)
    {
        // dir becomes the velocity vector: unit direction × speed.
        dir.Normalize();
        dir *= velocity;

        Vector3 spawnPos = pos;
        GameObject s;
        int curvature = 0;
        if (SuperSpinSmashTriggered() && !ground.grounded)
        {
            curvature = Mathf.RoundToInt(GetMoveX());
            CurveRumble();
        }

        ShellScript shellScript = null;
        if (!NetworkManager.Online())
        {
            s = Instantiate(shell, spawnPos, Quaternion.identity);
            shellScript = s.GetComponent<ShellScript>();
            shellScript.curvature = curvature;
            shellScript.daddy = data;
        }
        else
        {
            object[] instanceData = new object[2];
            instanceData[0] = data.playerNum;
            instanceData[1] = curvature;
            s = PhotonNetwork.Instantiate("PlayerShell", spawnPos, cannon.transform.rotation, 1, instanceData);
            shellScript = s.GetComponent<ShellScript>();
        }
        if (data.bot)
        {
            data.GetComponentInChildren<BotBrain>().OnLaunchShell(s.GetInstanceID());
        }

        // Transform right is set after spawn, so the online spawn rotation is overridden.
        s.transform.right = dir;
        shellScript.jumpShot = !ground.grounded;
        shellScript.charged = chargeShot;
        Rigidbody2D shellRb = s.GetComponent<Rigidbody2D>();
        shellRb.velocity = dir;

        // Online non-spooky shells switch to extrapolated sync.
        if (NetworkManager.Online() && !data.ModActive(ModManager.Mod.SpookyShells))
        {
            ShellSync shellSync = s.GetComponent<ShellSync>();
            shellSync.SyncExtrapolated();
        }
        return s;
    }
    /// <summary>
    /// Fires the blank, uncharged kick and consumes blankAmmo. Sticky grounded tanks stop and get
    /// the normal kick. Sliding tanks get the big kick at or below slideVelThreshold and the small
    /// one above. Airborne tanks get a projected kick.
    /// </summary>
    void CoughShot()
    {
        ShootEffects(2);
        blankAmmo = false;
        if (ground.grounded || ground.floating)
        {
            Vector3 recoil = -cannon.transform.up;
            recoil.Normalize();
            rb.angularVelocity = 0;
            if (sticky)
            {
                rb.velocity = Vector2.zero;
                rb.AddForce((Vector2)recoil * settings.recoilForce);
            }
            else if (rb.velocity.magnitude <= settings.slideVelThreshold)
            {
                rb.AddForce((Vector2)recoil * settings.recoilForceSlideBig);
            }
            else
            {
                rb.AddForce((Vector2)recoil * settings.recoilForceSlideSmall);
            }
        }
        else
        {
            AddForceProjected(-cannon.transform.up, settings.shootForce);
        }
    }

    void UpdateDisconnect()
    {
    }

    /// <summary>
    /// Keeps speed along the push and drops everything else: 10 × velocity is projected onto the
    /// push direction, velocity and spin are zeroed, then push plus projection is applied. Example:
    /// moving 5 units/s straight along the push adds 50 to the force; moving sideways adds nothing.
    /// </summary>
    void AddForceProjected(Vector3 dir, float force)
    {
        Vector3 momentum = Vector3.Project(rb.velocity * 10, dir * force);
        rb.velocity = Vector2.zero;
        rb.angularVelocity = 0;
        Vector2 force2d = dir * force + momentum;
        rb.AddForce(force2d);
        lastForceAdd = force2d;
    }

    /// <summary>
    /// A landing bounce, only above bounceVelocityThreshold and after the bounce buffer has run
    /// out. A ray from 1 unit below the centre toward the contact finds the surface normal. The
    /// velocity to reflect is the other body's point velocity minus ours, or -lastVelocity for
    /// static ground. The new velocity is the negated reflection, scaled by bounceDampenCurve and
    /// clamped to bounceCap. Example: falling at 30 onto flat floor gives 30 × curve(30) straight
    /// up.
    /// </summary>
    protected virtual void Bounce(Collision2D coll)
    {
        float modInitRatio = !ground.grounded ? .5f : 0;
        if (lastVelocity.magnitude > settings.bounceVelocityThreshold && bounceBuffer <= 0)
        {
            bounceBuffer = bounceBufferMax;
            RaycastHit2D hit = Physics2D.Raycast(transform.position - transform.up, -((Vector2)transform.position - coll.contacts[0].point).normalized, 100, terrainLayer);
            Vector2 applyVel = coll.relativeVelocity;
            if (coll.rigidbody)
            {
                applyVel = coll.rigidbody.GetPointVelocity(hit.point) - lastVelocity;
            }
            else
            {
                applyVel = -lastVelocity;
            }

            if (!NetworkManager.Online())
            {
                BounceFX(coll.contacts[0].point, coll.relativeVelocity.magnitude, 0);
            }
            else
            {
                sync.Snap();
                photonView.RPC("BounceFX", PhotonTargets.All, coll.contacts[0].point, coll.relativeVelocity.magnitude, (byte)0); //0 = terrain, 1 = tank
            }
            // Rumble strength is impact speed / 25, so 25 units/s gives full-scale bounce rumble.
            BounceRumble(coll.relativeVelocity.magnitude / 25);
            rb.velocity = Vector2.zero;
            rb.angularVelocity = 0;
            rb.velocity = Vector2.ClampMagnitude(-Vector2.Reflect(applyVel.normalized, hit.normal) * applyVel.magnitude * settings.bounceDampenCurve.Evaluate(applyVel.magnitude), settings.bounceCap);
            StartCoroutine(TestSuperSpin(true, settings.superSpinBounceForce));
        }
    }

    public void PlayBounceFX(Vector2 pos, float magnitude, byte type) //0 = terrain, 1 = tank
    {
        if (!NetworkManager.Online())
        {
            BounceFX(pos, magnitude, type);
        }
        else
        {
            photonView.RPC("BounceFX", PhotonTargets.All, pos, magnitude, type);
        }
    }

    [PunRPC]
    void BounceFX(Vector2 pos, float magnitude, byte type)
    {
        if (type == 0)
        {
            RuntimeManager.PlayOneShot("event:/Tank_Bounce", MusicManager.instance.normalizeSoundPosition(transform.position));
            ParticleManager.instance.spawnBumpSpark(pos, magnitude);
        }
        else if (type == 1)
        {
            ParticleManager.instance.spawnBumpSpark(pos, 20);
            if (tankCollisionInstance != null && tankCollisionInstance != null)
            {
                tankCollisionPitchInstance.setValue(magnitude / 25);
                tankCollisionInstance.set3DAttributes(RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
                tankCollisionInstance.start();
            }
        }
    }

    /// <summary>
    /// Runs on the tank being bumped. The other tank's share of combined speed (0.5 when both are
    /// still) scales an impulse away from it, plus a ground or aerial minimum. A stun follows when
    /// the other tank was at least as fast, or was fast, came in at a wide angle and at a similar
    /// speed. Both the stun and the reveal record the bumper for kill credit.
    /// </summary>
    [PunRPC]
    public void BumpPlayer(Vector2 otherPos, Vector2 otherVel, Vector2 otherUp, float collisionVel, byte playerNum)
    {
        if (!stunMeOnceDontGetStunnedAgain)
        {
            float velocityPercentage;
            Vector2 mVel = VelocityQuickMaffs();
            if (otherVel.magnitude + mVel.magnitude == 0)
            {
                velocityPercentage = .5f;
            }
            else
            {
                velocityPercentage = otherVel.magnitude / (otherVel.magnitude + mVel.magnitude);
            }
            rb.velocity = Vector2.zero;
            float aerialMod = !ground.grounded ? settings.knockbackMinimumAerial : settings.knockbackMinimum;
            Vector3 dir = ((Vector2)transform.position - otherPos).normalized;
            Vector3 knockback = dir * (collisionVel * velocityPercentage + aerialMod);
            if (data.playerNum == 0)
            {
                Debug.Log("BUMPING. Other Velocity: " + otherVel.magnitude + ". My velocity: " + mVel.magnitude + ". Velocity difference: " + Mathf.Abs(otherVel.magnitude - mVel.magnitude));
            }
            rb.AddForce(knockback, ForceMode2D.Impulse);
            // && binds tighter than ||, so the second alternative needs all three of its
            // conditions.
            bool bumpStun = otherVel.magnitude >= mVel.magnitude || otherVel.magnitude > settings.bumpSignificantVelocity && Vector2.Angle(otherVel, mVel) >= settings.bumpAngleThreshold && Mathf.Abs(otherVel.magnitude - mVel.magnitude) <= settings.bumpVelocityThreshold;
            if (bumpStun)
            {
                // Stun length scales from min to max with the other tank's speed, capped at
                // maxHitVelocity. Example: min 0.2, max 1, cap 40, other at 20 gives 0.6 s.
                float timeTilHit = settings.minHitStunTime + (settings.maxHitStunTime - settings.minHitStunTime) * Mathf.Min(otherVel.magnitude / settings.maxHitVelocity, 1);
                if (data.playerNum == 0)
                    MonoBehaviour.print("STUNNED for " + timeTilHit + " seconds.");
                GetStunned(timeTilHit, bumpStun);
                // A tank squarely above or below also gets an upward impulse along the other
                // tank's up, capped at playerBoopForce.
                if (Vector3.Dot(transform.up, otherUp) > 0.5f || Vector3.Dot(-transform.up, dir) > 0.5f)
                {
                    rb.AddForce(otherUp * Mathf.Min(settings.playerBoopForce, collisionVel + settings.collisionUpBoopMinimum), ForceMode2D.Impulse);
                }
            }
            viewUtil.RevealInvisible();
            SetOwnership(playerNum);
            sync.Snap();
        }
    }

    public Collider2D[] StaticTerrainTouchList()
    {
        // Up to 5 overlapping static-terrain colliders; unused slots stay null.
        Collider2D[] results = new Collider2D[5];
        rb.OverlapCollider(staticTerrainContactFilter, results);
        return results;
    }

    /// <summary>
    /// Owner-side collision rules; remote copies skip them. Terrain contacts decide between a
    /// landing bounce and recording impact speed. The remaining rules are tried in order, only when
    /// the contact is not static terrain: hazards kill, tanks bump or squash, deadly physics
    /// objects crush, and targets break.
    /// </summary>
    void OnCollisionEnter2D(Collision2D coll)
    {
        if (IsNonLocal())
        {
            return;
        }
        if ((terrainLayer.value & (1 << coll.gameObject.layer)) > 0)
        {
            // A contact normal close enough to the tank's down (above bounceDotThreshold) counts
            // as landing on its belly and bounces.
            if (Vector2.Dot(-transform.up, coll.contacts[0].normal) > settings.bounceDotThreshold)
            {
                Bounce(coll);
                if (data && data.bot)
                {
                    data.GetComponentInChildren<BotBrain>().OnLand(false);
                }
            }
            else
            {
                Vector2 normalVelocity = coll.relativeVelocity;
                if (normalVelocity.magnitude > lastGlompVelocity)
                {
                    lastGlompVelocity = coll.relativeVelocity.magnitude;
                }
            }
        }
        // Crush check while riding a deadly physics object: it must move toward the wall, the wall
        // must face against the ground normal (dot below -0.5), and the object must be at its
        // deadly speed. Otherwise the tank gets a small shove against the object's motion.
        if ((staticTerrainLayer.value & (1 << coll.gameObject.layer)) > 0)
        {
            if (ground.raycastGroundPhysicsObject && ground.raycastGroundPhysicsObject.deadly)
            {
                if (coll.transform.parent == null || coll.transform.parent != ground.raycastGroundPhysicsObject.transform)
                {
                    if (coll.gameObject != ground.raycastGroundPhysicsObject.gameObject)
                    {
                        Vector2 velocity = ground.raycastGroundPhysicsObject.rb.GetRelativePointVelocity(ground.raycastGroundPhysicsObject.transform.InverseTransformPoint(ground.groundPoint));
                        if (Vector3.Dot(coll.contacts[0].normal, velocity.normalized) < 0 && Vector3.Dot(coll.contacts[0].normal, ground.groundNormal) < -0.5f && velocity.magnitude >= ground.raycastGroundPhysicsObject.deadlyVelocity)
                        {
                            squanchDir = coll.contacts[0].normal;
                            int killer = ground.raycastGroundPhysicsObject.GetOwner(data.playerNum);
                            PlayerData playerKiller = GameManager.instance.GetPlayer(killer);
                            // The squash angle comes from the contact normal (atan2 of y and x),
                            // which DeathFX uses for the squash effect direction.
                            bool didKill = Die(ReasonForDeath.PhysicsObject, killer, false, true, Mathf.Atan2(coll.contacts[0].normal.y, coll.contacts[0].normal.x));
                            if (didKill && playerKiller)
                            {
                                Debug.Log("PHYSICS KILL TYPE 2");
                                playerKiller.stats[PlayerData.Stat.physicsKills] += 1;
                                AchievementManager.instance.IncrementAchievement("Phynessed", 1, true, playerKiller);
                            }
                            Randall randall = ground.raycastGroundPhysicsObject.GetComponent<Randall>();
                            if (randall)
                            {
                                randall.Squanch();
                            }
                        }
                        else
                        {
                            rb.AddForce(-velocity.normalized * 10, ForceMode2D.Impulse);
                        }
                    }
                }
            }
        }
        else if (coll.gameObject.tag == hazard && data.mine)
        {
            Die(ReasonForDeath.Fell, lastBoopedByPlayer, false, true);
        }
        else if (coll.gameObject.tag == "Player")
        {
            Player p = coll.gameObject.GetComponent<Player>();
            PlayerSync pSync = coll.gameObject.GetComponent<PlayerSync>();
            if (p)
            {
                // Each other tank is handled once per step, and only while both are alive.
                if (p != lastSquanchedPlayer && !p.dead && !dead)
                {
                    lastSquanchedPlayer = p;
                    // A squash clears both tanks' stuns and undoes this step's collision response;
                    // other contacts become a bump handled one physics step later.
                    if (!squanchDetector.OnCollisionEnterCheckForSquanch(coll))
                    {
                        StartCoroutine(BumpCheck(coll, p));
                    }
                    else
                    {
                        controlStun = false;
                        p.controlStun = false;
                        VelocityReset();
                    }
                }

            }
        }
        else if (coll.transform.parent != null)
        {
            // Two deadly physics objects crushing the tank between them: the colliding one must
            // move toward it at its deadly speed.
            PhysicsObject po = coll.transform.parent.GetComponent<PhysicsObject>();
            if (po != null && ground.raycastGroundPhysicsObject != null && po != ground.raycastGroundPhysicsObject &&
                po.deadly && ground.raycastGroundPhysicsObject.deadly)
            {
                Vector2 velocity = po.rb.GetRelativePointVelocity(po.transform.InverseTransformPoint(ground.groundPoint));
                if (Vector3.Dot(coll.contacts[0].normal, velocity.normalized) < 0 && velocity.magnitude >= po.deadlyVelocity)
                {
                    squanchDir = coll.contacts[0].normal;
                    int killer = po.GetOwner(data.playerNum);
                    PlayerData playerKiller = GameManager.instance.GetPlayer(killer);
                    bool didKill = Die(ReasonForDeath.PhysicsObject, po.GetOwner(data.playerNum), false, true, Mathf.Atan2(coll.contacts[0].normal.y, coll.contacts[0].normal.x));
                    if (didKill && playerKiller)
                    {
                        Debug.Log("PHYSICS KILL TYPE 1");
                        playerKiller.stats[PlayerData.Stat.physicsKills] += 1;
                        AchievementManager.instance.IncrementAchievement("Phynessed", 1, true, playerKiller);
                    }
                }
            }
        }
        else if (coll.gameObject.GetComponent<TargetModeTarget>())
        {
            TargetModeTarget target = coll.gameObject.GetComponent<TargetModeTarget>();
            // Each target is tested once per step. A target breaks only when the tank is airborne,
            // moving downward relative to its own orientation (past targetSquanchDot), and the
            // target is below it. Below means it is nearer the centre than a point 2 units up.
            // Otherwise the tank bounces off.
            if (target != collidedTarget)
            {
                Vector2 lastVel = lastVelocity.normalized;
                // A tank just launched by AddForceProjected has no recorded velocity yet, so the
                // pushed force's direction is used.
                if (lastVelocity == Vector2.zero)
                {
                    lastVel = lastForceAdd.normalized;
                }
                Debug.Log("Dot OK: " + (Vector3.Dot(lastVel, -transform.up) > settings.targetSquanchDot) + " Target below OK: " + (Vector3.Distance(transform.position, target.transform.position) < Vector3.Distance(transform.position + 2 * transform.up, target.transform.position)));
                if (Vector3.Dot(lastVel, -transform.up) > settings.targetSquanchDot && Vector3.Distance(transform.position, target.transform.position) < Vector3.Distance(transform.position + 2 * transform.up, target.transform.position) && !ground.grounded)
                {
                    RuntimeManager.PlayOneShot("event:/Target_Squanch", transform.position);
                    target.Break();
                    VelocityReset();
                    Debug.Log("Broke target at time " + Time.time);
                }
                else
                {
                    Debug.Log("Failed to break target.");
                    Bounce(coll);
                }
                collidedTarget = target;
            }
        }
    }

    void CorrectLastVelocity()
    {

    }

    /// <summary>
    /// Undoes the collision response by restoring the velocity recorded at the start of the step.
    /// If that was zero, the last projected force is re-applied instead.
    /// </summary>
    public void VelocityReset(bool resetAngular = true)
    {
        rb.velocity = lastVelocity;
        if(lastVelocity == Vector2.zero)
        {
            Debug.Log("RESETTING VELOCITY");
            rb.AddForce(lastForceAdd);
        }
        if (resetAngular)
        {
            rb.angularVelocity = 0;
        }
    }

    /// <summary>
    /// Best guess of current velocity: the recorded one, or the last projected force turned into
    /// one step of velocity change, force × dt / mass. Example: force 500, dt 0.02, mass 2 gives 5.
    /// </summary>
    public Vector2 VelocityQuickMaffs()
    {
        if (lastVelocity == Vector2.zero)
        {
            return lastForceAdd * Time.fixedDeltaTime / rb.mass;
        }
        return lastVelocity;
    }

    /// <summary>
    /// Entering a hazard trigger kills the owning copy as a fall, credited to the last tank that
    /// bumped it.
    /// </summary>
    void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.tag == hazard && data.mine && !dead)
        {
            RuntimeManager.PlayOneShot("event:/BlastZone", MusicManager.instance.normalizeSoundPosition(transform.position));
            Die(ReasonForDeath.Fell, lastBoopedByPlayer, false, true);
        }
    }

    /// <summary>
    /// Owner copies read the body; remote copies read the synced velocity.
    /// </summary>
    public Vector2 GetVelocity()
    {
        if (isMine)
        {
            return rb.velocity;
        }
        return sync.recievedVelocity;
    }

    /// <summary>
    /// Resolves a tank-to-tank bump one physics step later, if both are still alive. When neither
    /// is inside its bump grace, the other tank is bumped with our pre-impact velocity and this
    /// tank with theirs. A local other tank is called directly. A remote one is desynced for the
    /// stun time and sent the bump by RPC. Kill credit and rumble are recorded even when grace
    /// blocked the bump.
    /// </summary>
    IEnumerator BumpCheck(Collision2D coll, Player p)
    {
        yield return new WaitForFixedUpdate();
        if (!p.dead && !dead)
        {
            if (!stunMeOnceDontGetStunnedAgain && !p.stunMeOnceDontGetStunnedAgain)
            {
                Vector2 collPos = coll.contacts[0].point;
                Vector2 collVel = coll.relativeVelocity;
                PlayBounceFX(collPos, collVel.magnitude, 1);
                Vector2 otherVel = !p.IsNonLocal() ? p.lastVelocity : p.sync.recievedVelocity;
                // The speed used for knockback is the closing speed between the two tanks.
                float vel = (otherVel - lastVelocity).magnitude;
                if (!p.IsNonLocal())
                {
                    p.BumpPlayer(transform.position, lastVelocity, transform.up, vel, (byte)data.playerNum);
                }
                else
                {
                    // The remote stun length uses this tank's speed with the same min/max formula
                    // as BumpPlayer.
                    float velocityPercentage = lastVelocity.magnitude / (lastVelocity.magnitude + otherVel.magnitude + .5f);
                    float timeTilHit = settings.minHitStunTime + (settings.maxHitStunTime - settings.minHitStunTime) * Mathf.Min(lastVelocity.magnitude / settings.maxHitVelocity, 1);
                    Debug.Log("Bump Desync time: " + timeTilHit);
                    p.sync.BumpDesync(photonView.ownerId, timeTilHit);
                    p.photonView.RPC("BumpPlayer", PhotonTargets.All, (Vector2)transform.position, lastVelocity, (Vector2)transform.up, vel, (byte)data.playerNum);
                }
                BumpPlayer((Vector2)p.transform.position, otherVel, (Vector2)p.transform.up, vel, (byte)p.data.playerNum);
            }
            SetOwnership(p.data.playerNum);
            BoopRumble();
        }
    }



    /// <summary>
    /// While airborne against a terrain physics object, that object's conveyor behaviour gets the
    /// contact normal.
    /// </summary>
    void OnCollisionStay2D(Collision2D coll)
    {
        if ((terrainLayer.value & (1 << coll.gameObject.layer)) > 0 && !ground.grounded)
        {
            PhysicsObject po = coll.gameObject.GetComponent<PhysicsObject>();
            if (po)
            {
                po.Conveyor(this, coll.contacts[0].normal);
            }
        }
    }

    /// <summary>
    /// Plays the terrain collision sound at volume speed / 30.
    /// </summary>
    void CollisionAudio(Collision2D coll)
    {
        if (Collision_Terrain_Volume != null && collisionTerrainInstance != null)
        {
            Collision_Terrain_Volume.setValue(coll.relativeVelocity.magnitude / 30f);
            collisionTerrainInstance.set3DAttributes(RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
            collisionTerrainInstance.start();
        }
    }

    /// <summary>
    /// Credit lasts 5 s from the latest contact; CancelInvoke restarts the timer on each new bump.
    /// </summary>
    public void SetOwnership(int player)
    {
        lastBoopedByPlayer = player;
        CancelInvoke(endOwnership);
        Invoke(endOwnership, 5);
    }

    void EndOwnership()
    {
        lastBoopedByPlayer = -1;
    }

    public SpriteRenderer getSprite()
    {
        return spr;
    }

    public Color GetColor()
    {
        return data.GetColor();
    }

    /// <summary>
    /// A caught shell becomes this tank's, its velocity is added to the tank, and one round is
    /// regained (capped).
    /// </summary>
    public void Catch(ShellScript s, Vector2 vel)
    {
        s.daddy = data;
        rb.velocity += vel;
        incrementAmmo();
    }

    public bool IsSticky()
    {
        return sticky;
    }

    /// <summary>
    /// Needs both the Slippery ground tag and the global treadableIce switch.
    /// </summary>
    public bool IsSlippery()
    {
        return ground.terrainTag == slippery && treadableIce;
    }

    /// <summary>
    /// Remote copies use the synced grounded flag.
    /// </summary>
    public bool IsGrounded()
    {
        if (!IsNonLocal())
            return ground.grounded;
        return sync.grounded;
    }

    /// <summary>
    /// Remote copies only know fireHeld, so that stands in for aiming there.
    /// </summary>
    public bool IsAiming()
    {
        if (!IsNonLocal())
            return aiming;
        return fireHeld;
    }

    public void unlockSticky()
    {
        gravCancel = false;
    }

    /// <summary>
    /// Jump sequence. Gravity is cancelled and jumping set. Jumping within the spring window makes
    /// a spring jump and closes the window; clearing landingFrames cancels any glomp. Full-tilt
    /// input is sampled 0.04 s in for a super spin, a spring adds extra squat time, and the rest of
    /// longJumpWindow passes before the hop fires. A buffered press or a jump still held then adds
    /// a double or boost jump, unless stunned. Stickiness returns after gravCancelFrames physics
    /// steps; jumping stays true 0.5 s longer so suspension doesn't push mid-air.
    /// </summary>
    IEnumerator Jump()
    {
        gravCancel = true;
        jumping = true;
        bool springing = false;
        if (springingFrames > 0)
        {
            springing = true;
            springingFrames = 0;
        }
        landingFrames = 0;
        if (springing)
            JumpEffects(4);
        else
            JumpEffects(3);

        yield return new WaitForSeconds(0.04f);
        bool canSuperSpin = Mathf.Abs(GetMoveX()) == 1;
        if (springing)
        {
            yield return new WaitForSeconds(settings.springJumpSquatAdd);
        }
        // Example with longJumpWindow 0.15: the hop fires 0.15 s after the press (plus squat time
        // for a spring), giving that long to keep holding for the boost.
        yield return new WaitForSeconds(settings.longJumpWindow - 0.04f);
        if (!controlStun)
        {
            ShortJump(canSuperSpin, springing);
            if (bufferJump)
            {
                bufferJump = false;
                DoubleJump();
            }
            else if (data.controls.JumpHeld() && boosts > 0)
            {
                BoostJump();
            }
        }
        else
        {
            jumping = false;
        }
        for (int i = 0; i < settings.gravCancelFrames; i++)
        {
            yield return new WaitForFixedUpdate();
        }
        unlockSticky();
        yield return new WaitForSeconds(0.5f);
        jumping = false;
    }

    public void JumpEffects(byte type)
    {
        if (!NetworkManager.Online())
        {
            JumpEffectsPrivate(type);
        }
        else
        {
            photonView.RPC("JumpEffectsPrivate", PhotonTargets.All, type);
        }
    }

    [PunRPC]
    public void JumpEffectsPrivate(byte type)
    {
        switch (type)
        {
            case 0:
                // Records the hop so an air jump within 0.2 s doesn't replay it.
                lastShortHopped = Time.time;
                RuntimeManager.PlayOneShot(JumpHopPath, MusicManager.instance.normalizeSoundPosition(transform.position));
                ParticleManager.instance.jumpTerrain(transform.position, transform.eulerAngles.z, ground.terrainTag);
                break;
            case 1: //Air jump
                if (Time.time - lastShortHopped > .2f)
                {
                    JumpEffects(0);
                }
                viewUtil.Jump();
                RuntimeManager.PlayOneShot(JumpJetPath, MusicManager.instance.normalizeSoundPosition(transform.position));
                break;
            case 2: //Stored air jump
                viewUtil.AirJump();
                RuntimeManager.PlayOneShot(JumpHopJetPath, MusicManager.instance.normalizeSoundPosition(transform.position));
                break;
            case 3: //No sound for non-sticky jumping
                viewUtil.anim.SetTrigger("jump");
                break;
            case 4: //Spring jump
                viewUtil.anim.SetTrigger("springjump");
                break;
            case 5: //Spring jump success
                viewUtil.particles.springParticle.Play();
                RuntimeManager.PlayOneShot("event:/Mario_Jump", MusicManager.instance.normalizeSoundPosition(transform.position));
                break;
        }
    }

    /// <summary>
    /// Optional super spin. Then a hop force of shortJumpForce, plus superSpinJumpForce while full
    /// tilt is still held. A spring jump adds an impulse of up × springForceMultiplier and its
    /// effect.
    /// </summary>
    public void ShortJump(bool canSuperSpin, bool springing)
    {
        if (canSuperSpin)
        {
            StartCoroutine(TestSuperSpin(true, settings.superSpinForce));
        }
        Vector3 force = Vector3.zero;
        if (springing)
        {
            force = transform.up * settings.springForceMultiplier;
            landSpringVelocity = Vector2.zero;
            JumpEffects(5);
        }
        if (AUTO_SUPER_SPINS && canSuperSpin && Mathf.Abs(GetMoveX()) == 1)
        {
            rb.AddForce(transform.up * (settings.shortJumpForce + settings.superSpinJumpForce));
        }
        else
        {
            rb.AddForce(transform.up * settings.shortJumpForce);
        }
        if (springing)
        {
            rb.AddForce(force, ForceMode2D.Impulse);
        }
        JumpEffects(0);
    }

    /// <summary>
    /// Spends a boost unless conserveBoost or InfiniteJumps is set.
    /// </summary>
    public void BoostJump()
    {
        if (!conserveBoost)
        {
            if (!data.ModActive(ModManager.Mod.InfiniteJumps))
            {
                boosts--;
            }
        }
        rb.AddForce(transform.up * settings.jumpForce);
        JumpEffects(1);
    }

    /// <summary>
    /// Only the upward part of the current motion is kept: speed × clamp01(dot(up, direction))
    /// along up. Example: 10 units/s at 60° from up leaves 5 along up; falling leaves 0. The push
    /// is doubleJumpForce × max(doubleJumpVelocityMin, 1 - speed / (force × fixedDeltaTime)); with
    /// force 1000 and dt 0.02, a speed of 5 gives 0.75.
    /// </summary>
    public void DoubleJump()
    {
        StartCoroutine(TestSuperSpin(true, settings.superSpinAirJumpForce));

        if (!data.ModActive(ModManager.Mod.InfiniteJumps))
        {
            boosts--;
        }
        float velocityDamp = Mathf.Clamp01(Vector2.Dot(transform.up, rb.velocity.normalized));
        rb.velocity = transform.up * rb.velocity.magnitude * velocityDamp;
        rb.angularVelocity = 0;
        rb.AddForce(transform.up * settings.doubleJumpForce * Mathf.Max(settings.doubleJumpVelocityMin, 1 - (rb.velocity.magnitude / (settings.doubleJumpForce * Time.fixedDeltaTime))));
        JumpEffects(2);
    }

    /// <summary>
    /// A new grapple shot replaces any running one.
    /// </summary>
    public void Grapple()
    {
        if (grappleCoroutine != null)
        {
            StopCoroutine(grappleCoroutine);
        }
        grappleCoroutine = StartCoroutine(StartGrapple());
    }

    /// <summary>
    /// Destroys the link objects and only strips the spring joint from anything else, so a grabbed
    /// physics object survives release.
    /// </summary>
    void DeleteGrapple()
    {

        grappleStuck = false;
        foreach (Rigidbody2D r in grapples)
        {
            if (r != null)
            {
                if (r.gameObject.name == grappleLink)
                {
                    Destroy(r.gameObject);
                }
                else
                {
                    Destroy(r.GetComponent<SpringJoint2D>());
                }
            }
        }
        grapples.Clear();
    }

    /// <summary>
    /// Fires the grapple along the cannon. A raycast up to 1000 units finds the anchor; hits on the
    /// TerrainShellPassthrough layer count as misses, and a miss aims at a point 15 units ahead.
    /// The line travels at 100 units per second, so a 25-unit shot takes 0.25 s. On a hit, a chain
    /// of 5 spring joints is built toward the anchor. The coroutine handle stays set until
    /// ReleaseGrapple, so IsGrappleActive stays true after the chain is built.
    /// </summary>
    IEnumerator StartGrapple()
    {
        DeleteGrapple();
        Vector3 startPoint = grappleSpawn.transform.position;
        Vector3 dir = cannon.transform.up;
        float t = 0;
        GrappleLineRender lineRender = GetComponentInChildren<GrappleLineRender>();
        LineRenderer lr = lineRender.lr;
        lr.enabled = false;
        RaycastHit2D hit = Physics2D.Raycast(startPoint, dir, 1000, grappleMask.value);
        Vector3 hitPoint = startPoint + dir * 15;
        bool getHit = hit && !(hit.collider.gameObject.layer == LayerMask.NameToLayer(terrainShellPassthrough));
        if (getHit)
        {
            hitPoint = hit.point;
        }
        Vector3[] points = new Vector3[2];
        lr.positionCount = 2;
        points[0] = startPoint;
        points[1] = startPoint;
        lr.SetPositions(points);
        // Effect code 3 is the grapple-fire effect.
        ShootEffects(3);
        grappleSFX = RuntimeManager.CreateInstance("event:/Grapple_Loop");
        grappleSFX.getParameter("masterVol", out grappleSFXparam);
        grappleSFXparam.setValue(1);
        grappleSFX.set3DAttributes(RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
        grappleSFX.start();
        while (t < 1.0f)
        {
            yield return null;
            startPoint = grappleSpawn.transform.position;
            t += Time.deltaTime * 100 / Vector3.Distance(startPoint, hitPoint);
            lr.enabled = true;
            lr.SetPosition(1, startPoint);
            lr.SetPosition(0, Vector3.Lerp(startPoint, hitPoint, t));
            grappleSFX.set3DAttributes(RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
        }
        grappleSFX.stop(STOP_MODE.ALLOWFADEOUT);
        grappleSFX.release();
        if (getHit)
        {

            dir = (hitPoint - startPoint).normalized;
            grappleStuck = true;
            startPoint = grappleSpawn.transform.position;
            ShakeManager.instance.Shake(.5f);
            lineRender.normal = dir;
            GrappleRumble();
            RuntimeManager.PlayOneShot("event:/Grapple_Thunk", MusicManager.instance.normalizeSoundPosition(hitPoint));
            ParticleManager.instance.spawnBumpSpark(hit.point, 30);
            lineRender.SetPoints();
            lineRender.chain[lineRender.chain.Length - 1] = shellSpawn.transform;
            lineRender.lr.enabled = true;
            lineRender.lr.sortingLayerName = "Frg";
            Vector3 terrainPoint = hit.point;
            Rigidbody2D attached = rb;
            int segments = 5;
            terrainPoint.z = startPoint.z;
            // The chain's rest length is 40% of the gap, so the springs pull the tank in. Example:
            // 20 units apart gives 8 in total, 1.6 per segment.
            float totalDist = Vector3.Distance(startPoint, terrainPoint)*.4f;
            float individualDist = totalDist / segments;
            for (int i = 0; i < segments; i++)
            {
                GameObject go = null;
                Rigidbody2D newrb = hit.collider.attachedRigidbody;
                bool attachedOnly = false;
                // If the anchor collider has a rigidbody, the last joint goes on that body,
                // anchored at the hit point with zero length and stiffer settings. Otherwise every
                // segment gets a new link object spaced evenly toward the anchor.
                if(i == segments-1 && newrb)
                {
                    go = newrb.gameObject;
                    attachedOnly = true;
                }
                else
                {
                    go = new GameObject();
                    go.name = grappleLink;
                    go.transform.position = Vector3.Lerp(startPoint, terrainPoint, ((float)(i+1) / (float)segments));
                    go.transform.up = dir;
                    newrb = go.AddComponent<Rigidbody2D>();
                }
                go.AddComponent<SpringJoint2D>();
                SpringJoint2D join = go.GetComponent<SpringJoint2D>();
                join.connectedBody = attached;
                join.autoConfigureConnectedAnchor = false;
                join.autoConfigureDistance = false;
                join.frequency = 5;
                join.distance = individualDist;
                if (attachedOnly)
                {
                    join.anchor = go.transform.InverseTransformPoint(terrainPoint);
                    lineRender.chain[lineRender.chain.Length - 2 - i] = attached.transform;
                    join.distance = 0;
                    join.dampingRatio = 1;
                    join.frequency = 10;
                }
                else
                {
                    lineRender.chain[lineRender.chain.Length - 2 - i] = go.transform;
                }
                // On plain terrain the last link is kinematic and pins the chain; every other link
                // and any grabbed body stays dynamic.
                if(i != segments -1 || attachedOnly)
                {
                    newrb.bodyType = RigidbodyType2D.Dynamic;
                }
                else
                {
                    newrb.bodyType = RigidbodyType2D.Kinematic;
                }
                // Earlier links are freed of constraints and given mass 1.
                if(attached != rb)
                {
                    attached.constraints = RigidbodyConstraints2D.None;
                    attached.mass = 1;
                }
                // The first joint hangs on the tank at local (0.5, 20).
                if (i == 0) {
                    join.connectedAnchor = new Vector2(.5f, 20);
                }
                attached = newrb;
                grapples.Add(attached);
            }
        }
    }

    /// <summary>
    /// Stops a shot in flight and its sound, and releases the tank's end of the chain. The chain is
    /// deleted only when its far body has the same tag as this tank; otherwise the links stay with
    /// the tank-side joint off.
    /// </summary>
    void ReleaseGrapple()
    {
        if (grappleCoroutine != null)
        {
            StopCoroutine(grappleCoroutine);
            grappleSFX.stop(STOP_MODE.ALLOWFADEOUT);
            grappleSFX.release();
            grappleCoroutine = null;
        }
        grappleActive = false;
        grappleLineRender.enabled = true;
        grappleLineRender.chain[grappleLineRender.chain.Length - 1] = null;
        if (grapples.Count > 0)
        {
            grapples[0].GetComponent<SpringJoint2D>().enabled = false;
            if (grapples[grapples.Count - 1].gameObject.tag == base.gameObject.tag)
            {
                DeleteGrapple();
            }
        }
    }

    public bool IsGrappleActive()
    {
        return !(grappleCoroutine == null);
    }

    public bool IsGrappleStuck()
    {
        return grappleStuck;
    }

    /// <summary>
    /// Thrust along the tank's up × (2 - clamp01(dot(up, motion))): double while not moving upward,
    /// single when moving straight up. Also keeps the loop sound positioned and at full volume.
    /// </summary>
    public void UpdateJetpacking()
    {
        float velocityDamp = Mathf.Clamp01(Vector2.Dot(transform.up, rb.velocity.normalized));
        rb.AddForce(transform.up * settings.jetpackForce * (2 - velocityDamp));
        jetpackSFX.set3DAttributes(RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
        jetpackSfxParam.setValue(1);
    }

    /// <summary>
    /// Emitter modes: 0 none, 1 grass, 2 water skim, 3 grass inside the Tankorage zone. Ground
    /// grass needs at least 5 units/s and not floating; skimming needs sliding while floating at 5
    /// units/s. Invisible tanks show none.
    /// </summary>
    public void MoveParticles()
    {
        if (data.ModActive(ModManager.Mod.Invisible))
        {
            viewUtil.SetEmitters(0);
            return;
        }
        if (ground.grounded)
        {
            Vector2 velocity = GetVelocity();
            if (velocity.magnitude >= 5 && !ground.floating && ground.terrainTag == grass)
            {
                if (GameManager.currentPlaylist != null && GameManager.currentPlaylist.GetCurrentLevel().IsInZone(Map.Zone.Tankorage))
                {
                    viewUtil.SetEmitters(3);
                }
                else
                {
                    viewUtil.SetEmitters(1);
                }
                return;
            }
        }
        if (!sticky && ground.floating)
        {
            if (rb.velocity.magnitude >= 5)
            {
                viewUtil.SetEmitters(2);
                return;
            }
        }
        viewUtil.SetEmitters(0);
    }

    /// <summary>
    /// Clears controlStun before starting so Stun's guard lets the new stun run, and sets bump
    /// grace.
    /// </summary>
    public void GetStunned(float time, bool controlStunned)
    {
        StopCoroutine(Stun(time, controlStunned));
        controlStun = false;
        StartCoroutine(Stun(time, controlStunned));
        stunMeOnceDontGetStunnedAgain = true;
    }

    /// <summary>
    /// Only runs when not already control-stunned. For the stun's length, gravity is cancelled and
    /// the tank slides. A control stun ends early if controlStun is cleared elsewhere, e.g. by a
    /// squash. Bump grace lifts 0.5 s in, and stars show while control-stunned.
    /// </summary>
    public IEnumerator Stun(float time, bool controlStunned)
    {
        if (!controlStun)
        {
            if (controlStunned)
            {
                controlStun = true;
            }
            gravCancel = true;
            sticky = false;
            float unlockTime = Time.time + time;
            float preventDoubleCollisionTime = Time.time + 0.5f;
            while (Time.time < unlockTime && (controlStun || !controlStunned))
            {
                if (Time.time > preventDoubleCollisionTime)
                {
                    stunMeOnceDontGetStunnedAgain = false;
                }
                yield return null;
                if (controlStun)
                {
                    viewUtil.displayingStars = true;
                }
            }
            stunMeOnceDontGetStunnedAgain = false;
            gravCancel = false;
            sticky = true;
            viewUtil.displayingStars = false;
            controlStun = false;
        }
    }

    public void SetActive(bool active)
    {
        if (NetworkManager.Online())
        {
            photonView.RPC("SetActivePrivate", PhotonTargets.All, active);
        }
        else
        {
            SetActivePrivate(active);
        }
    }

    [PunRPC]
    private void SetActivePrivate(bool active)
    {
        _active = active;
    }

    /// <summary>
    /// Only creates the tank and assigns data; Initialize still has to run through LinkData.
    /// </summary>
    static public GameObject Spawn(PlayerData newData, Vector3 newPosition, Quaternion newRotation)
    {
        GameObject newTank = Instantiate(newData.tankPrefab, newPosition, newRotation);
        newTank.GetComponent<Player>().data = newData;
        return newTank;
    }

    /// <summary>
    /// Each gib spawns at a random rotation and is pushed in a random unit direction × gibForce
    /// with random torque up to gibMaxTorque, tinted the player colour.
    /// </summary>
    public void SpawnGibs()
    {
        foreach (GameObject g in gibs)
        {
            GameObject newg = Instantiate(g, transform.position, Quaternion.Euler(0, 0, Random.Range(0, 360)));
            Vector2 force = Random.insideUnitCircle;
            force.Normalize();
            force *= gibForce;
            float torque = Random.Range(-gibMaxTorque, gibMaxTorque);
            newg.GetComponent<Rigidbody2D>().AddForce(force);
            newg.GetComponent<Rigidbody2D>().AddTorque(torque);
            newg.GetComponent<SpriteRenderer>().color = data.GetColor();
        }
    }

    public void CastDown()
    {
        // Drops the tank onto the ground below the ground detector. With no hit the distance is 0
        // and nothing moves.
        RaycastHit2D cast = Physics2D.Raycast(ground.transform.position, -transform.up, 200, ground.mask);
        transform.Translate(-transform.up * cast.distance, Space.World);
    }

    public void WaterSlide(float surface)
    {
        // Adds a skip force while vertical speed is below buoyancyThreshold.
        if (rb.velocity.y < settings.buoyancyThreshold)
            rb.AddForce(Vector2.up * settings.skipForce);
    }

    /// <summary>
    /// Landing: records impact speed for the glomp, pushes into the ground above
    /// enterGravVelThreshold, opens the super-flip window and refills boosts.
    /// </summary>
    public void HitGround()
    {
        lastGlompVelocity = GetVelocityMagnitude();
        if (rb.velocity.magnitude >= settings.enterGravVelThreshold)
        {
            EnterGravity();
        }
        StartCoroutine(TestSuperFlip());
        boosts = settings.maxBoosts;
    }

    public bool CanWaterSlide()
    {
        // Skim needs an owned, sliding tank with enough horizontal speed, tilted no more than
        // maxSkipAngle, and moving within maxSkipVelAngle of horizontal.
        return isMine && !sticky && Mathf.Abs(rb.velocity.x) >= settings.minSkipVel && Vector2.Angle(transform.right, Vector2.right) <= settings.maxSkipAngle &&
            (Vector2.Angle(rb.velocity, Vector2.right) <= settings.maxSkipVelAngle || Vector2.Angle(rb.velocity, Vector2.left) <= settings.maxSkipVelAngle);
    }

    /// <summary>
    /// Detects a fast stick flick. Per-frame stick movement distances are kept over the last window
    /// seconds (keyboard or controller value). When they add up to at least 0.8 and the stick now
    /// points past 0.85 sideways, the flick time is recorded and the history cleared. Example: a
    /// keyboard snap from 0 to 1 in one frame is a flick; a slower push spread over more than the
    /// window is not. Paused frames are skipped; a data without controls ends the coroutine at
    /// once.
    /// </summary>
    IEnumerator TestSlam()
    {
        if (data.controls == null)
        {
            yield break;
        }
        List<float> distDeltas = new List<float>();
        List<float> timeDeltas = new List<float>();
        Vector2 initPos = new Vector2(data.controls.GetHorizontalAxis(), data.controls.GetVerticalAxis());
        float window;
        if (data.IsKeyboard())
        {
            window = settings.smashWindowKeyboard;
        }
        else
        {
            window = settings.smashWindowController;
        }
        while (true)
        {
            while (Time.timeScale == 0)
            {
                yield return null;
            }
            Vector2 move = new Vector2(data.controls.GetHorizontalAxis(), data.controls.GetVerticalAxis());
            distDeltas.Add(Vector2.Distance(initPos, move));
            timeDeltas.Add(Time.deltaTime);
            initPos = move;
            while (Util.SumList(timeDeltas) > window)
            {
                timeDeltas.RemoveAt(0);
                distDeltas.RemoveAt(0);
            }
            if (Util.SumList(distDeltas) >= .8 && Mathf.Abs(move.x) > .85f)
            {
                timeDeltas.Clear();
                distDeltas.Clear();
                lastSmashed = Time.time;
            }
            yield return null;
        }
    }

    /// <summary>
    /// The view's yaw passes 90 when turned around; a missing view counts as unflipped.
    /// </summary>
    public bool Flipped()
    {
        if (view == null)
        {
            return false;
        }
        return view.localRotation.eulerAngles.y > 90;
    }

    /// <summary>
    /// Starts a flip when drive input over 0.3 points against the current facing. Any previous flip
    /// coroutine is stopped and its flags cleared first.
    /// </summary>
    public void TestFlipping()
    {
        if (!flipping)
        {
            if (GetMoveX() > .3 && Flipped())
            {
                if (flipCoroutine != null)
                {
                    StopCoroutine(flipCoroutine);
                }
                flipping = false;
                superFlip = false;
                fliplock = false;
                flipCoroutine = StartCoroutine(flipAnimation());
            }
            else if (GetMoveX() < -.3 && !Flipped())
            {
                if (flipCoroutine != null)
                {
                    StopCoroutine(flipCoroutine);
                }
                flipping = false;
                superFlip = false;
                fliplock = false;
                flipCoroutine = StartCoroutine(flipAnimation());
            }
        }
    }

    /// <summary>
    /// Dead tanks have every collider and the physics child switched off. Living tanks get them
    /// back unless overrideColliderActive is set.
    /// </summary>
    public void UpdateDeathColliders()
    {
        for (int i = 0; i < colliders.Length; i++)
        {
            if (dead)
            {
                colliders[i].enabled = !dead;
                physics.gameObject.SetActive(!dead);
            }
            else if (!overrideColliderActive)
            {
                colliders[i].enabled = !dead;
                physics.gameObject.SetActive(!dead);
            }
        }
    }

    /// <summary>
    /// Water angular drag while submerged and not floating.
    /// </summary>
    public float GetAngularDrag()
    {
        if (ground.touchingWater && !ground.floating)
        {
            return settings.waterAngularDrag;
        }
        else
        {
            return settings.angularDrag;
        }
    }

    public void FlipInstant(bool flip)
    {
        if (!NetworkManager.Online())
        {
            FlipInstantPrivate(flip);
        }
        else
        {
            photonView.RPC("FlipInstantPrivate", PhotonTargets.All, flip);
        }
    }

    /// <summary>
    /// Sets the facing directly, without the animation.
    /// </summary>
    [PunRPC]
    private void FlipInstantPrivate(bool flip)
    {
        if (flip)
        {
            view.localEulerAngles = new Vector3(0, 180, 0);
        }
        else
        {
            view.localEulerAngles = new Vector3(0, 0, 0);
        }
    }

    /// <summary>
    /// Turns the view 180° over 1 / flipSpeed seconds (superFlipSpeed for a super flip, which
    /// TestSuperFlip can switch on mid-flip). fliplock, which blocks firing on release, is on
    /// between flipImmobilizeRatio and 1 - flipImmobilizeRatio; with ratio 0.2 that is from 20% to
    /// 80% of the turn. The end rotation is set exactly, and everything stops if the view is
    /// destroyed.
    /// </summary>
    IEnumerator flipAnimation()
    {
        flipping = true;
        if (!superFlip)
        {
            RuntimeManager.PlayOneShot("event:/Tank_Pivot", MusicManager.instance.normalizeSoundPosition(transform.position));
        }
        else
        {
            RuntimeManager.PlayOneShot("event:/Tank_Super_Pivot", MusicManager.instance.normalizeSoundPosition(transform.position));
        }
        if (!Flipped())
        {
            float t = 0;
            while (t < 1 && view)
            {
                t += Time.deltaTime * (!superFlip ? settings.flipSpeed : settings.superFlipSpeed);
                t = Mathf.Clamp01(t);
                view.localRotation = Quaternion.Euler(0, t * 180, 0);
                if (t >= 1 - settings.flipImmobilizeRatio)
                {
                    fliplock = false;
                }
                else if (t >= settings.flipImmobilizeRatio)
                {
                    fliplock = true;
                }
                yield return null;
            }
            if (view)
            {
                view.localRotation = Quaternion.Euler(0, 180, 0);
            }
        }
        else
        {
            float t = 0;
            while (t < 1 && view)
            {
                t += Time.deltaTime * (!superFlip ? settings.flipSpeed : settings.superFlipSpeed);
                t = Mathf.Clamp01(t);
                view.localRotation = Quaternion.Euler(0, (1f - t) * 180, 0);
                if (t >= 1 - settings.flipImmobilizeRatio)
                {
                    fliplock = false;
                }
                else if (t >= settings.flipImmobilizeRatio)
                {
                    fliplock = true;
                }
                yield return null;
            }
            if (view)
            {
                view.localRotation = Quaternion.Euler(0, 0, 0);
            }
        }
        flipping = false;
        superFlip = false;
        fliplock = false;
    }

    /// <summary>
    /// For 2 seconds, counted in physics steps, adds angularDragCurve(t) on top of the base angular
    /// drag. superSpinning keeps UpdateDrag from overwriting it.
    /// </summary>
    IEnumerator AngularDragCurve()
    {
        float t = 0;
        superSpinning = true;
        while (t < 2)
        {
            rb.angularDrag = GetAngularDrag() + settings.angularDragCurve.Evaluate(t);
            t += Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }
        superSpinning = false;
        rb.angularDrag = GetAngularDrag();
    }

    /// <summary>
    /// Auto mode (jumps, bounces): full-tilt input gives a torque against the input sign one
    /// physics step later, the drag curve and the effect. Manual mode (air shots): needs a recent
    /// flick; it waits one step only when airFrames is at most superSpinFrames.
    /// </summary>
    IEnumerator TestSuperSpin(bool auto, float torque)
    {
        if (auto)
        {
            if (Mathf.Abs(GetMoveX()) == 1)
            {
                yield return new WaitForFixedUpdate();
                rb.AddTorque(-torque * Mathf.Sign(GetMoveX()));
                StopCoroutine(AngularDragCurve());
                StartCoroutine(AngularDragCurve());
                SuperSpinFX(data.controls.GetHorizontalAxis() < 0);
            }
        }
        else
        {
            float timeLaunched = Time.time;
            if (SuperSpinSmashTriggered())
            {
                if (airFrames <= settings.superSpinFrames)
                {
                    yield return new WaitForFixedUpdate();
                    rb.AddTorque(-torque * Mathf.Sign(GetMoveX()));
                    SuperSpinFX(data.controls.GetHorizontalAxis() < 0);
                }
                else
                {
                    rb.AddTorque(-torque * Mathf.Sign(GetMoveX()));
                    SuperSpinFX(GetMoveX() < 0);
                }
            }
        }
    }

    /// <summary>
    /// True within spinWindowSmash seconds of a flick while there is drive input.
    /// </summary>
    public bool SuperSpinSmashTriggered()
    {
        return Time.time - lastSmashed < settings.spinWindowSmash && GetMoveX() != 0;
    }

    void BendShell()
    {
    }

    private void SuperSpinFX(bool counterClockwise)
    {
        if (!NetworkManager.Online())
        {
            SuperSpinFXPrivate(counterClockwise);
        }
        else
        {
            photonView.RPC("SuperSpinFXPrivate", PhotonTargets.All, counterClockwise);
        }
    }

    [PunRPC]
    private void SuperSpinFXPrivate(bool counterClockwise)
    {
        RuntimeManager.PlayOneShot("event:/Super_Spin", MusicManager.instance.normalizeSoundPosition(transform.position));
        viewUtil.spawnSuperSpin(counterClockwise);
    }

    /// <summary>
    /// For spinWindowLaunch seconds after a landing or grounded shot, checked each frame: a flick
    /// during a flip upgrades it to a super flip with its own sound and particle.
    /// </summary>
    IEnumerator TestSuperFlip()
    {
        float timeLaunched = Time.time;

        while (Time.time - timeLaunched < settings.spinWindowLaunch)
        {
            if (Time.time - lastSmashed < settings.spinWindowSmash && GetMoveX() != 0 && flipping)
            {
                superFlip = true;
                RuntimeManager.PlayOneShot("event:/Tank_Super_Pivot", MusicManager.instance.normalizeSoundPosition(transform.position));
                if (NetworkManager.Online())
                {
                    photonView.RPC("SpawnPivotParticle", PhotonTargets.All);
                }
                else
                {
                    SpawnPivotParticle();
                }
                yield break;
            }
            yield return new WaitForEndOfFrame();
        }
    }

    [PunRPC]
    void SpawnPivotParticle()
    {
        viewUtil.spawnSuperPivot(!Flipped());
    }

    /// <summary>
    /// Frozen tanks count as dead for every check that reads this.
    /// </summary>
    public bool dead
    {
        get
        {
            return dead_ || frozen;
        }
    }

    /// <summary>
    /// Reapplies mod-driven state; tutorial skips it. Reload time comes from the mod manager (fast
    /// for cheaters). With restockCork, champagne is on for the win-screen winner or with Drinking,
    /// and the cork is reset unless an endgame component handles it. Scale is default, big, little
    /// or balanced by score. The jetpack is turned off without its mod, and invisibility is
    /// applied.
    /// </summary>
    public void ActivateMods(bool restockCork = true)
    {
        if (ModManager.instance)
        {
            if (ModManager.GetCurrentMode() == ModManager.GameMode.Tutorial)
            {
                return;
            }
            if (data.cheater)
            {
                reloadTime = ModManager.instance.fastReload;
            }
            else
            {
                reloadTime = ModManager.instance.GetReloadSpeed(data);
            }
            if (restockCork)
            {
                champagneActive = false;
                if (GameManager.IsOnWinScreen())
                {
                    champagneActive = data.IsWinner();
                }
                else
                {
                    champagneActive = data.ModActive(ModManager.Mod.Drinking);
                }
                if (GetComponent<PlayerEndgame>() == null)
                {
                    if (champagneActive && viewUtil != null)
                    {
                        viewUtil.StopCork();
                        viewUtil.StartCork();
                        shotCork = false;
                    }
                }
            }
            else if (viewUtil != null)
            {
                viewUtil.StopCork();
            }
            Vector3 move = new Vector3(DEFAULT_SCALE, DEFAULT_SCALE, transform.localScale.z);
            if (data.ModActive(ModManager.Mod.BigTanks))
            {
                move = new Vector3(settings.bigScale, settings.bigScale, transform.localScale.z);
            }
            else if (data.ModActive(ModManager.Mod.LittleTanks))
            {
                move = new Vector3(settings.smallScale, settings.smallScale, transform.localScale.z);
            }
            else if (data.ModActive(ModManager.Mod.SizeBalance))
            {
                move = BalanceScale();
            }
            if (!data.ModActive(ModManager.Mod.Jetpack))
            {
                viewUtil.SetJetpackEmitter(false);
                DisableJetpacking();
            }
            viewUtil.SetInvisibility(data.ModActive(ModManager.Mod.Invisible));
            transform.localScale = move;
            // The grapple line object is only reconsidered while inactive: any grapple is cleared,
            // then the object is enabled if the Grapple mod is on.
            if (!grappleLineRender.gameObject.activeSelf)
            {
                ReleaseGrapple();
                DeleteGrapple();
                grappleLineRender.gameObject.SetActive(data.ModActive(ModManager.Mod.Grapple));
            }
        }
    }

    /// <summary>
    /// Stops the loop; the instance is released only when asked, so it can start again later.
    /// </summary>
    private void DisableJetpacking(bool release = false)
    {
        jetpacking = false;
        jetpackSFX.stop(STOP_MODE.ALLOWFADEOUT);
        if (release)
        {
            jetpackSFX.release();
        }
    }

    /// <summary>
    /// Scales with score against the average, capped at 3 points either way. Example: average 2,
    /// score 3.5 gives 0.5, halfway from the default toward maxBalanceScale; score 6 caps at
    /// maxBalanceScale.
    /// </summary>
    private Vector3 BalanceScale()
    {
        float scale = DEFAULT_SCALE;
        float average = GameManager.instance.GetAverageScore();
        if (data.GetScore() > average)
        {
            float ratio = Mathf.Min((data.GetScore() - average), 3) / 3;
            scale += (settings.maxBalanceScale - DEFAULT_SCALE) * ratio;
        }
        else if (data.GetScore() < average)
        {
            float ratio = Mathf.Min((average - data.GetScore()), 3) / 3;
            scale -= (DEFAULT_SCALE - settings.minBalanceScale) * ratio;
        }
        return new Vector3(scale, scale, transform.localScale.z);
    }

    IEnumerator Boop(float time)
    {
        booped = true;
        yield return new WaitForSeconds(time);
        booped = false;
    }

    /// <summary>
    /// Re-starting sets booped for the new duration.
    /// </summary>
    public void GetBooped(float time)
    {
        StopCoroutine("Boop");
        StartCoroutine(Boop(time));
    }

    public bool Die(int deathType = 0, int killer = -1, bool shieldOnly = false, bool pierceShield = false, float squanchDir = 0, bool offline = false, int shellCode = 0)
    {
        return Die((ReasonForDeath)deathType, killer, shieldOnly, pierceShield, squanchDir, offline, shellCode);
    }

    /// <summary>
    /// Gatekeeper for deaths: invincibility blocks everything but falls, and dead tanks or a second
    /// call in the same frame are ignored. Offline, or with offline set, DiePrivate runs locally;
    /// online, every client runs it by RPC. Returns false when a shield will absorb the hit or the
    /// call was ignored.
    /// </summary>
    public bool Die(ReasonForDeath deathType = ReasonForDeath.Shot, int killer = -1, bool shieldOnly = false, bool pierceShield = false, float squanchDir = 0, bool offline = false, int shellCode = 0)
    {
        if (!invincible || deathType == ReasonForDeath.Fell)
        {
            if (!dead)
            {
                if (!killedThisFrame)
                {
                    killedThisFrame = true;
                    bool blockDeath = false;
                    if (shield != null && !pierceShield)
                    {
                        blockDeath = true;
                    }
                    if (!NetworkManager.Online() || offline)
                    {
                        DiePrivate((int)deathType, killer, shieldOnly, pierceShield, squanchDir, shellCode);
                    }
                    else
                    {
                        Debug.Log("dying in online");
                        photonView.RPC("DiePrivate", PhotonTargets.All, (int)deathType, killer, shieldOnly, pierceShield, squanchDir, shellCode);
                    }
                    return !blockDeath;
                }
            }
        }
        return false;
    }

    [PunRPC]
    public bool DiePrivate(int deathInt = 0, int killer = -1, bool shieldOnly = false, bool pierceShield = false, float squanchDir = 0, int shellCode = 0)
    {
        ReasonForDeath deathType = (ReasonForDeath)deathInt;
        bool shieldBreak = false;
        if (!invincible || deathType == ReasonForDeath.Fell)
        {
            if (!dead)
            {
                if (shield != null)
                {
                    Debug.Log("Breaking shield.");
                    shieldBreak = true;
                    BreakShield();
                    if (!pierceShield)
                    {
                        health = 1;
                        return false;
                    }
                }

                if (!shieldOnly)
                {
                    if (ModManager.FreezeTagActive())
                    {
                        // Shot (0), Suicide (2) and Lightning (6) freeze the tank instead of
                        // killing it; the game-over check still runs.
                        switch(deathInt)
                        {
                            case 0:
                            case 2:
                            case 6:
                                Freeze();
                                GameManager.instance.UpdateGameOver();
                                return true;
                            default:
                                break;
                        }
                    }

                    data.OnDeath();
                    if (NetworkManager.Online())
                    {
                        if (isMine)
                        {
                            sync.killedBy = killer;
                            sync.killType = deathInt;
                        }
                    }
                    dead_ = true;
                    data.player = null;
                    GameManager.instance.UpdateGameOver();
                    ShakeManager.instance.Shake(0.2f);
                    bool wasSquanched = deathType == ReasonForDeath.Squanch || deathType == ReasonForDeath.PhysicsObject;
                    StartCoroutine(DeathFX(wasSquanched, squanchDir, deathType == ReasonForDeath.Delete));
                    if (data.ModActive(ModManager.Mod.Rubberbanding) && GameManager.instance.PlayingInArena())
                    {
                        // Each death speeds the game up by 5% with Rubberbanding.
                        GameManager.currentTimeScale *= 1.05f;
                        Debug.Log("Increasing time scale. New time scale: " + GameManager.currentTimeScale);
                    }
                    _active = false;
                    physics.gameObject.SetActive(false);
                    rb.isKinematic = true;
                    rb.velocity = Vector3.zero;
                    rb.angularVelocity = 0;
                    // && binds tighter than ||: terrain is told unless deathmatch is running, or
                    // when stock mode leaves this player with no stocks.
                    if (!ModManager.DeathmatchActive() || ModManager.StockModeActive() && data.stocks == 0)
                    {
                        TerrainManager.instance.OnDestroyPlayer(data.GetTeamIDFriendlyFireAgnostic());
                    }
                    if (data.bot)
                    {
                        BotBrain bot = data.GetComponentInChildren<BotBrain>();
                        if (bot != null)
                        {
                            bot.OnDeath(deathInt);
                        }
                    }
                    if(data.miniMe && !PlayerData.JingusExists(data.playerNum))
                    {
                        data.RemovePersonalMod((int)ModManager.Mod.Jingus);
                    }
                    data.wonLastRound = false;
                    DeathRumble();
                    if (GameManager.LobbyActive())
                    {
                        GameManager.instance.activePlayers.Remove(data);
                    }
                    else if (ModManager.AllowedToSpawnDeathTarget(data))
                    {
                        // Only the owning client spawns the afterlife target, placed at z -5;
                        // miniMe tanks don't get one.
                        if (!NetworkManager.Online() || photonView.isMine)
                        {
                            if (!data.miniMe)
                            {
                                GameObject target = Instantiate(afterlifeTarget, transform.position, Quaternion.identity);
                                target.transform.position = new Vector3(target.transform.position.x, target.transform.position.y, -5);
                                target.GetComponent<AfterlifeTarget>().data = data;
                            }
                        }
                    }
                    // With no killer, drink events credit the dead player.
                    int killerID = data.playerNum;
                    if (killer >= 0)
                    {
                        killerID = killer;
                    }
                    if (deathType == ReasonForDeath.PhysicsObject)
                    {
                        data.drinkEvents.Add(new DrinkEvent(DrinkEvent.DrinkEventType.Physics, killerID));
                        if (killer >= 0)
                        {
                            GameManager.instance.GetPlayer(killer).stats[PlayerData.Stat.physicsKills] += 1;
                        }
                    }
                    else if (deathType == ReasonForDeath.Lightning)
                    {
                        data.drinkEvents.Add(new DrinkEvent(DrinkEvent.DrinkEventType.Zapped, killerID));
                        if (killer >= 0)
                        {
                            GameManager.instance.GetPlayer(killer).stats[PlayerData.Stat.scienceKills] += 1;
                        }
                    }
                    else if (deathType == ReasonForDeath.Fell)
                    {
                        data.drinkEvents.Add(new DrinkEvent(DrinkEvent.DrinkEventType.Fell, killerID));
                        offScreenBubble.SpawnBlastParticle();
                        if (killer >= 0)
                        {
                            GameManager.instance.GetPlayer(killer).stats[PlayerData.Stat.plummetKills] += 1;
                            if (GameManager.instance.GetPlayer(killer).mine)
                            {
                                AchievementManager.instance.TriggerAchievement("Dumpster Dunk");
                            }
                        }
                        else if (ModManager.PenaltiesEnabled())
                        {
                            GameManager.instance.PenaltyConfirmed(data.playerNum);
                        }
                    }
                    else if (deathType == ReasonForDeath.Squanch)
                    {
                        data.drinkEvents.Add(new DrinkEvent(DrinkEvent.DrinkEventType.Squanch, killerID));
                        if (killer >= 0)
                        {
                            if (GameManager.instance.GetPlayer(killer).mine)
                            {
                                SaveData.ChangeValue("squashes", 1);
                                AchievementManager.instance.IncrementAchievement("DONT TREAD ON ME");
                                if (shieldBreak)
                                {
                                    AchievementManager.instance.TriggerAchievement("No Mercy");
                                }
                            }
                        }
                    }
                    if (deathType == ReasonForDeath.Suicide)
                    {
                        data.drinkEvents.Add(new DrinkEvent(DrinkEvent.DrinkEventType.Suicide, data.playerNum));
                        data.stats[PlayerData.Stat.suicides] += 1;
                        if (ModManager.PenaltiesEnabled() && !data.miniMe)
                        {
                            GameManager.instance.PenaltyConfirmed(data.playerNum);
                        }
                        PlayerData suicideKiller = GameManager.instance.GetPlayer(killer);
                    }
                    else if (killer == -1 || killer == data.playerNum)
                    {
                        if (GameManager.instance.PlayingInArena())
                        {
                            data.stats[PlayerData.Stat.deaths] += 1;
                        }
                    }
                    else
                    {
                        // Kills on enemies score for the killer; with penalties, friendly kills
                        // penalise the killer instead. MiniMe deaths do neither.
                        PlayerData playerKiller = GameManager.instance.GetPlayer(killer);
                        if (playerKiller)
                        {
                            if (!data.miniMe && (!playerKiller.IsFriendly(data)))
                            {
                                GameManager.instance.KillConfirmed(killer);
                            }
                            else if(ModManager.PenaltiesEnabled() && playerKiller.IsFriendly(data) && !data.miniMe)
                            {
                                GameManager.instance.PenaltyConfirmed(killer);
                            }
                        }
                        if(playerKiller && playerKiller.bot)
                        {
                            BotBrain bot = playerKiller.GetComponentInChildren<BotBrain>();
                            if (bot)
                            {
                                bot.OnKill(deathInt);
                            }
                        }
                        if (GameManager.instance.PlayingInArena())
                        {
                            data.stats[PlayerData.Stat.deaths] += 1;
                            // The kills stat indexes activePlayers by the killer's number.
                            GameManager.instance.activePlayers[killer].stats[PlayerData.Stat.kills] += 1;
                        }
                    }
                    if (MusicManager.instance != null)
                    {
                        MusicManager.instance.trackOff(data.character.characterID, transform.position);
                        MusicManager.instance.checkMagic();
                    }
                }
                else if (deathType == ReasonForDeath.Fell)
                {
                    offScreenBubble.SpawnBlastParticle();
                }
            }
        }
        return true;
    }

    [ContextMenu("Freeze")]
    public void Freeze()
    {
        // Ignored within 3 frames of the last freeze or thaw. Mass is raised on the next
        // FixedUpdate through UpdateIce.
        if (Time.frameCount - lastFrozenFrame < 3)
        {
            return;
        }
        frozen = true;
        if (iceBlock)
        {
            iceBlock.gameObject.SetActive(true);
        }
        rb.velocity = Vector2.zero;
        rb.angularVelocity = 0;
        lastFrozenFrame = Time.frameCount;
        RuntimeManager.PlayOneShot("event:/Ice_Freeze");
    }

    [ContextMenu("Unfreeze")]
    [PunRPC]
    void UnfreezePrivate(bool force = false)
    {
        // force skips the 3-frame guard, so remote copies thaw even right after freezing.
        if (Time.frameCount - lastFrozenFrame < 3 && !force)
        {
            return;
        }
        frozen = false;
        if (iceBlock)
        {
            iceBlock.gameObject.SetActive(false);
        }
        lastFrozenFrame = Time.frameCount;
        RuntimeManager.PlayOneShot("event:/Ice_Unfreeze");
    }

    /// <summary>
    /// Thaws locally, then on other clients with force.
    /// </summary>
    public void Unfreeze()
    {
        UnfreezePrivate();
        if(NetworkManager.Online())
        {
            photonView.RPC("UnfreezePrivate", PhotonTargets.Others, true);
        }
    }

    /// <summary>
    /// Stay passthrough until it's safe to collide
    /// </summary>
    /// <returns></returns>
    IEnumerator Ethereal()
    {
        Debug.Log("STARTING ETHEREAL");
        BecomeEthereal();
        
        MakeEtherealRecursive(gameObject, true);

        // A zero-distance circle cast of radius 3 acts as an overlap test; it repeats every 0.1 s
        // until nothing on the block layer is near.
        RaycastHit2D hit = Physics2D.CircleCast(transform.position, 3, Vector2.up, 0, jingusBlockLayer);
        while (hit.collider != null)
        {
            Debug.Log("PLAYER IS BLOCKING");
            yield return new WaitForSeconds(0.1f);
            hit = Physics2D.CircleCast(transform.position, 3, Vector2.up, 0, jingusBlockLayer);
        }
        
        Debug.Log("STOPPING ETHEREAL");
        StopEthereal();
    }

    public void BecomeEthereal()
    {
        ethereal = true;
        MakeEtherealRecursive(gameObject, true);
    }

    public void StopEthereal()
    {
        ethereal = false;
        MakeEtherealRecursive(gameObject, false);
    }

    /// <summary>
    /// Counts consecutive steps in which the tank overlaps terrain. After settings.failSafeFrames
    /// of them, the tank is deleted everywhere and the player respawned; any clear step restarts
    /// the count.
    /// </summary>
    void TestFailSafe()
    {
        RaycastHit2D hit = Physics2D.CircleCast(transform.position, settings.failSafeCheckRadius, Vector2.zero, 0, terrainLayer);
        if(hit && hit.collider)
        {
            failSafeFrames--;
        }
        else
        {
            failSafeFrames = settings.failSafeFrames;
        }
        if(failSafeFrames <= 0)
        {
            Debug.LogError("FAIL SAFE RESPAWN");
            DeleteOnAllClients();
            data.player = null;
            data.RespawnDeathmatch();
        }
    }

    void OnDrawGizmos()
    {
        // Red while the fail-safe circle overlaps terrain, green otherwise.
        RaycastHit2D hit = Physics2D.CircleCast(transform.position, settings.failSafeCheckRadius, Vector2.zero, 0, terrainLayer);
        if (hit && hit.collider)
        {
            Gizmos.color = Color.red;
        }
        else
        {
            Gizmos.color = Color.green;
        }
        Gizmos.DrawSphere(transform.position + Vector3.back * 2, settings.failSafeCheckRadius);
    }

    /// <summary>
    /// Walks the whole hierarchy, moving objects from layer 13 to 9 when going ethereal and back
    /// when not; other layers are left alone.
    /// </summary>
    void MakeEtherealRecursive(GameObject obj, bool ethereal)
    {
        if(obj == null)
        {
            return;
        }
        if(ethereal && obj.layer == 13)
        {
            obj.layer = 9;
        }
        else if(!ethereal && obj.layer == 9)
        {
            obj.layer = 13;
        }
        foreach (Transform child in obj.transform)
        {
            if(null == child)
            {
                continue;
            }
            MakeEtherealRecursive(child.gameObject, ethereal);
        }
    }

    /// <summary>
    /// Silences everything tied to input: vibration, engine parameter, jetpack (released) and the
    /// slippy loop.
    /// </summary>
    public void StopInputBasedSound()
    {
        if (data != null && data.controller != null)
        {
            data.controller.StopVibration();
        }
        SetEngineSound(0);
        if (jetpacking)
        {
            Debug.Log("Disabling jetpack.");
            DisableJetpacking(true);
        }
        if (slippyLoop != null)
        {
            slippyLoop.stop(STOP_MODE.ALLOWFADEOUT);
        }
    }

    /// <summary>
    /// Stops and releases the FMOD instances this tank created. Everything is inside one try, so an
    /// exception only logs and OnDestroy carries on.
    /// </summary>
    void FmodReleaseOnDestroy()
    {
        try
        {
            if (teslaProx != null)
            {
                teslaProx.getPlaybackState(out teslaProxState);
                if (teslaProxState == PLAYBACK_STATE.PLAYING)
                    teslaProx.stop(STOP_MODE.ALLOWFADEOUT);
            }
            DisableJetpacking(true);
            if (chargeSfxInstance != null)
            {
                chargeSfxInstance.stop(STOP_MODE.ALLOWFADEOUT);
                chargeSfxInstance.release();
            }
            if (grappleSFX != null)
            {
                grappleSFX.getPlaybackState(out grappleSfxState);
                if (grappleSfxState == PLAYBACK_STATE.PLAYING)
                {
                    grappleSFX.stop(STOP_MODE.ALLOWFADEOUT);
                    grappleSFX.release();
                }
            }
            teslaProx.release();
            tankCollisionInstance.release();
            collisionTerrainInstance.release();
            firingPinInstance.release();
            tankMoveInstance.stop(STOP_MODE.ALLOWFADEOUT);
            tankMoveInstance.release();
            slippyLoop.stop(STOP_MODE.ALLOWFADEOUT);
            slippyLoop.release();

        }
        catch
        {
            Debug.Log("Tried to destroy non-initialized player.");
        }
    }

    /// <summary>
    /// Releases sounds first, then re-checks game over, since a tank leaving can end the round. The
    /// owner also removes this view's buffered RPCs from the server, so late joiners don't replay
    /// them.
    /// </summary>
    protected virtual void OnDestroy()
    {
        FmodReleaseOnDestroy();
        StopInputBasedSound();
        GameManager.instance.UpdateGameOver();

        if (data && data.controller != null)
        {
            data.controller.StopVibration();
        }
        if (NetworkManager.Online() && photonView.isMine)
        {
            PhotonNetwork.RemoveRPCs(photonView);
        }
    }

    /// <summary>
    /// Shot or other deaths burst and gib the view, then after 0.15 s play the explosion; 0.1 s
    /// later the object is hidden and destroyed 10 s on. Squashes flatten the view to half height
    /// and turn it into a loose prop (rigidbody and a 25×5 box collider on the Parts layer) that
    /// stays as a corpse. A game-ending death triggers slow motion. A dropped-out local tank is
    /// then destroyed on all clients, buffered for late joiners.
    /// </summary>
    IEnumerator DeathFX(bool wasSquanched, float squanchDir, bool droppedOut = false)
    {
        StopInputBasedSound();
        if (!wasSquanched)
        {
            ParticleManager.instance.deathParticles(transform.position + transform.up);
            viewUtil.DeathThiccen();
            DestroyView(droppedOut);
        }
        else
        {
            RuntimeManager.PlayOneShot("event:/Impact_Tank_Squanch", transform.position);
            ParticleManager.instance.spawnSquanch(transform.position, new Vector2(Mathf.Cos(squanchDir), Mathf.Sin(squanchDir)));
            ShakeManager.instance.Shake(1.1f);
            SquanchRumble();
            viewUtil.squanched = true;
            view.gameObject.transform.localScale = new Vector3(view.gameObject.transform.localScale.x, view.gameObject.transform.localScale.y / 2, view.gameObject.transform.localScale.z);
            view.gameObject.transform.position += view.gameObject.transform.up * -.2f;
            view.gameObject.AddComponent<Rigidbody2D>();
            BoxCollider2D col = view.gameObject.AddComponent<BoxCollider2D>();
            col.size = new Vector2(25, 5);
            view.gameObject.layer = LayerMask.NameToLayer("Parts");
            if (data.ModActive(ModManager.Mod.Jetpack))
            {
                viewUtil.particles.rocketJumpJetpack.gameObject.SetActive(false);
            }
        }
        if (GameManager.instance.GameOver())
        {
            GameManager.instance.SlowMo(true);
        }
        yield return new WaitForSeconds(0.15f);
        if (wasSquanched)
        {
            squanchCorpses.Enqueue(this);
            viewUtil.SetJetpackEmitter(false);
            // Keeps at most 20 corpses; the oldest is destroyed first.
            if (squanchCorpses.Count > 20)
            {
                Destroy(squanchCorpses.Dequeue().gameObject);
            }
        }
        else
        {
            RuntimeManager.PlayOneShot("event:/Tank_Explode", MusicManager.instance.normalizeSoundPosition(transform.position));
            yield return new WaitForSeconds(0.1f);
            ShakeManager.instance.Shake(2f);
            gameObject.SetActive(false);
            Destroy(gameObject, 10f);
        }
        if (!IsNonLocal())
        {
            if (droppedOut)
            {
                if (NetworkManager.Online())
                {
                    photonView.RPC("Destroy", PhotonTargets.AllBuffered);
                }
                else
                {
                    Destroy();
                }
            }
        }
    }

    [PunRPC]
    public void Destroy()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Gibs the view, then after 0.35 s destroys it (delete) or hides it.
    /// </summary>
    void DestroyView(bool delete = false)
    {
        viewUtil.Gib();
        if (delete)
        {
            Destroy(view.gameObject, 0.35f);
        }
        else
        {
            viewUtil.Invoke("HideView", 0.35f);
        }
    }

    void DeleteOnAllClients()
    {
        if (NetworkManager.Online())
        {
            photonView.RPC("Delete", PhotonTargets.All);
        }
        else
        {
            Delete();
        }
    }

    /// <summary>
    /// Turns the character's music off. The owner of a network-registered view removes it through
    /// Photon; anything else is destroyed locally.
    /// </summary>
    [PunRPC]
    public void Delete()
    {
        if (MusicManager.instance != null && data && data.character)
        {
            MusicManager.instance.trackOff(data.character.characterID, transform.position, false);
        }
        if (photonView && photonView.viewID > 0 && photonView.isMine)
        {
            PhotonNetwork.Destroy(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Clears the ordinary invincibility flag, then dies as Delete with the shield pierced.
    /// </summary>
    public void ForceDestroy()
    {
        RuntimeManager.PlayOneShot("event:/UI_Cancel");
        p_invincible = false;
        Die(ReasonForDeath.Delete, -1, false, true);
    }

    public void GiveShield()
    {
        if (!NetworkManager.Online())
        {
            GiveShieldPrivate();
        }
        else
        {
            photonView.RPC("GiveShieldPrivate", PhotonTargets.All);
        }
    }

    [PunRPC]
    public void GiveShieldPrivate()
    {
        if (shield == null)
        {
            shield = Instantiate(shieldPrefab, transform.position, Quaternion.identity);
            shield.transform.SetParent(transform);
            shield.transform.localPosition = new Vector3(0, 5f, 0);
            float move = shield.transform.localScale.x / Player.DEFAULT_SCALE * transform.localScale.x;
            shield.transform.localScale = new Vector3(move, move, move);
            MaterialPropertyBlock newBlock = new MaterialPropertyBlock();
            newBlock.SetColor("_Color", data.character.glowColor);
            shield.GetComponent<MeshRenderer>().SetPropertyBlock(newBlock);
        }
    }

    public void BreakShield()
    {
        if (!NetworkManager.Online())
        {
            BreakShieldPrivate();
        }
        else
        {
            photonView.RPC("BreakShieldPrivate", PhotonTargets.All);
        }
    }

    [PunRPC]
    void BreakShieldPrivate()
    {
        if (shield != null)
        {
            ParticleManager.instance.spawnShieldBreak(transform.position);
            Destroy(shield);
            RuntimeManager.PlayOneShot("event:/Shield_Break", MusicManager.instance.normalizeSoundPosition(transform.position));
            data.RemovePersonalMod((int)ModManager.Mod.ShieldPickup);
        }
    }

    /// <summary>
    /// Removes the shield locally without effects or mod changes.
    /// </summary>
    public void DeleteShield()
    {
        if (shield != null)
        {
            Destroy(shield);
        }
    }

    public void GiveCrown()
    {
    }

    public void DropCrown()
    {
    }

    /// <summary>
    /// Shows the decay look, then ends round-start invincibility after invincibleDecayTime.
    /// </summary>
    IEnumerator DecayInvincibility()
    {
        viewUtil.decayInvuln = true;
        yield return new WaitForSeconds(settings.invincibleDecayTime);
        SetInvincible(false, true);
    }

    public bool invincible
    {
        get
        {
            return p_invincible || startingInvincibility;
        }
    }

    /// <summary>
    /// Links data and tank both ways, then runs Initialize.
    /// </summary>
    public void LinkData(PlayerData d)
    {
        data = d;
        d.player = this;
        Initialize();
    }

    /// <summary>
    /// Finds the PlayerData whose view ID matches and links it. If this client owns that data, it
    /// also takes ownership of the tank's view; a missing match only logs.
    /// </summary>
    [PunRPC]
    public void LinkData(int num)
    {
        var players = GameObject.FindGameObjectsWithTag("PlayerData");
        foreach (var player in players)
        {

            PlayerData playerData = player.GetComponent<PlayerData>();
            if (playerData.photonView.viewID == num)
            {
                LinkData(playerData);
                if (playerData.photonView.isMine)
                {
                    Debug.Log("Data " + playerData.photonView.viewID + " is local. Taking control of player object...");
                    photonView.TransferOwnership(PhotonNetwork.player);
                }
                else
                {
                    Debug.Log("Data " + playerData.photonView.viewID + " is not local.");
                }
                return;
            }
        }

        Debug.Log("Link Failed: No matching data found in scene.");
    }

    /// <summary>
    /// Switching off round-start invincibility also arms cancelInvincibility, so Update keeps
    /// re-sending it. Online calls are buffered, so late joiners receive the current state.
    /// </summary>
    public void SetInvincible(bool b, bool roundStart = false)
    {
        if (!b)
        {
            if (roundStart)
            {
                cancelInvincibility = true;
            }
        }
        if (!NetworkManager.Online())
        {
            SetInvinciblePrivate(b, roundStart);
        }
        else
        {
            photonView.RPC("SetInvinciblePrivate", PhotonTargets.AllBuffered, b, roundStart);
        }
    }

    [PunRPC]
    void SetInvinciblePrivate(bool b, bool roundStart)
    {
        // roundStart chooses which of the two flags is written; clearing either one stops the
        // invincibility visuals.
        if (roundStart)
        {
            startingInvincibility = b;
        }
        else
        {
            p_invincible = b;
        }
        if (!b)
        {
            if (viewUtil)
            {
                viewUtil.StopInvincibility();
            }
        }
    }

    /// <summary>
    /// A negative character is ignored. The character indexes the meteor-trail prefabs used for the
    /// hit particle, which faces away from the tank and lasts 3 s.
    /// </summary>
    public void InvincibleHit(int character, Vector2 position)
    {
        if (character < 0)
        {
            return;
        }
        if (NetworkManager.Online())
        {
            photonView.RPC("InvincibleHitPrivate", PhotonTargets.All, (byte)character, position);
        }
        else
        {
            InvincibleHitPrivate((byte)character, position);
        }
    }

    [PunRPC]
    void InvincibleHitPrivate(byte character, Vector2 point)
    {
        RuntimeManager.PlayOneShot("event:/Invincible_Hit_Confirm", MusicManager.instance.normalizeSoundPosition(point));
        GameObject particle = Instantiate(viewUtil.particles.meteorTrails[character]);
        particle.transform.position = point;
        particle.transform.forward = (transform.position - (Vector3)point).normalized;
        ParticleManager.instance.SpawnMeteorBlip(point);
        Destroy(particle, 3);
    }

    [PunRPC]
    void SetID(int ID)
    {
        // Assigns the PhotonView ID sent by the caller.
        photonView.viewID = ID;
    }

    public bool active
    {
        get
        {
            // Input is allowed while _active is set and either there is no emote wheel, or no
            // emote is being chosen and the pause menu is closed.
            return _active && (!data.emoteWheel || (!data.DecidingEmote() && !GUIManager.instance.pauseMenu.active));
        }
    }

    /// <summary>
    /// The event path plays at position on every client; the default position is the origin.
    /// </summary>
    public void PlaySound(string index, Vector3 position = new Vector3())
    {
        if (NetworkManager.Online())
        {
            photonView.RPC("PlaySoundPrivate", PhotonTargets.All, index, position);
        }
        else
        {
            PlaySoundPrivate(index, position);
        }
    }

    [PunRPC]
    void PlaySoundPrivate(string index, Vector3 position)
    {
        RuntimeManager.PlayOneShot(index, MusicManager.instance.normalizeSoundPosition(position));
    }

    public bool HasBoost()
    {
        // True while at least one air jump remains.
        return boosts > 0;
    }
}
