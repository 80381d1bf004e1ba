 /*
  * Keeps a remote copy of a networked tank in step with its owner over Photon. On the owner,
  * OnPhotonSerializeView writes pose, velocity and state flags each send; other clients read the
  * same values back in the same order, queue pose packets in packetList, and Update or FixedUpdate
  * feeds them to the base class's Interpolate. A bump switches the copy to desynced local physics,
  * then blends it back toward received poses. StealPlayer lets this client hold ownership for a
  * set time before handing it back. Received flags also drive death, flipping, sounds and
  * particles on the copy.
  */
 using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerSync : InterpolatedObject {
    Player player;
    [HideInInspector]
    public bool facingLeft;
    [HideInInspector]
    public bool grounded;
    [HideInInspector]
    public bool exhaustEmitting;
    [HideInInspector]
    public bool snapping;
    [HideInInspector]
    public bool jetpacking;
    [HideInInspector]
    public bool edging;
    /// <summary>
    /// Jetpack state from the previous UpdateJetpack call, so that method reacts only to changes.
    /// </summary>
    bool wasJetpacking;
    [HideInInspector]
    public Vector2 recievedVelocity;
    byte particleSetting;
    Rigidbody2D rb;
    [HideInInspector]
    public float xTilt;
    /// <summary>
    /// Seconds Glomp waits before playing its effect.
    /// </summary>
    public float glompDelay;
    /// <summary>
    /// lerpRate at the start and end of a bump blend; DesyncLerp moves linearly from one to the
    /// other.
    /// </summary>
    public float desyncLerpStart;
    public float desyncLerpEnd;
    /// <summary>
    /// Upper bound on any bump blend duration.
    /// </summary>
    public float maxBumpLerpTime;
    public float bumpPredictFailsafeDist;
    public GameObject predictorPrefab;
    /// <summary>
    /// Predictor body used during a bump blend; BumpDesync destroys the old one before starting
    /// another.
    /// </summary>
    private GameObject currentPredictor;
    private Coroutine desyncLerp;

    private Vector3 previousPos;

    /// <summary>
    /// -2 means no killer has been received; together with killType -1, this keeps CheckForDead
    /// idle until a death arrives from the owner.
    /// </summary>
    public int killedBy = -2;
    public int killType = -1;

    /// <summary>
    /// Length of the current steal and the time it last started; each StealPlayer call resets both,
    /// which extends the hold.
    /// </summary>
    private float stolenForTime;
    private float lastStolen;
    
    /// <summary>
    /// Owner to give the view back to; -1 means none has been recorded yet.
    /// </summary>
    private int returnToOwner = -1;


    /// <summary>
    /// Set each FixedUpdate from touchingWater_online; when true, interpolation runs in FixedUpdate
    /// instead of Update.
    /// </summary>
    bool interpolateFixed;

    protected override void Awake() {
        base.Awake();
        player = GetComponent<Player>();
        rb = GetComponent<Rigidbody2D>();
        previousPos = transform.position;
    }

    void Start()
    {
        
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Write and read order must match exactly, because ReceiveNext returns values by position:
        // the 17 values written here pair one to one with the reads below, so Flipped lands in
        // facingLeft and GetMoveX lands in xTilt.
        if(stream.isWriting && photonView.isMine)
        {
            stream.SendNext(Time.time);
            stream.SendNext((Vector2)transform.position);
            stream.SendNext(transform.rotation.eulerAngles.z);
            stream.SendNext(rb.velocity);
            stream.SendNext(player.Flipped());
            stream.SendNext(player.aiming);
            stream.SendNext(player.ground.grounded);
            stream.SendNext(player.IsSticky());
            stream.SendNext((byte)player.ammo);
            stream.SendNext(player.GetMoveX());

            stream.SendNext(killedBy);
            stream.SendNext(killType);

            stream.SendNext(particleSetting);
            stream.SendNext(exhaustEmitting);
            
            stream.SendNext(player.jetpacking);

            stream.SendNext(snapping);
            // Snap is one-shot: it is sent once and then cleared, so a Snap call reaches remote
            // copies in the next send only.
            snapping = false;

            bool edging = false;
            // Without a view or cannon animator, the owner sends false.
            if (player.viewUtil && player.viewUtil.cannonAnim)
                edging = player.viewUtil.cannonAnim.GetBool("edging");
            stream.SendNext(edging);
        }
        else if(stream.isReading && !photonView.isMine)
        {
            float timeStamp = (float)stream.ReceiveNext();
            Vector2 pos = (Vector2)stream.ReceiveNext();
            float rot = (float)stream.ReceiveNext();
            recievedVelocity = (Vector2)stream.ReceiveNext();

            // Only the pose goes into the interpolation queue; the remaining reads just update
            // state.
            packetList.Add(new PositionPacket(pos, rot, recievedVelocity));

            facingLeft = (bool)stream.ReceiveNext();
           
            player.aiming = (bool)stream.ReceiveNext();

            grounded = (bool)stream.ReceiveNext();
            bool sticky = (bool)stream.ReceiveNext();
            player.ammo = (byte)stream.ReceiveNext();

            xTilt = (float)stream.ReceiveNext();

            killedBy = (int)stream.ReceiveNext();
            killType = (int)stream.ReceiveNext();

            particleSetting = (byte)stream.ReceiveNext();
            exhaustEmitting = (bool)stream.ReceiveNext();

            jetpacking = (bool)stream.ReceiveNext();

            bool s = (bool)stream.ReceiveNext();
            // A received snap only sets the flag, and the flag is cleared locally after
            // Interpolate uses it, so a false from the stream never cancels a pending snap.
            if(s)
                snapping = true;

            // Sticky is taken from the owner only while fully synced; in any other mode the local
            // ground check overrides the received grounded value.
            if (currentSyncMode == SyncMode.synced)
                player.sticky = sticky;
            else
                grounded = player.ground.grounded;

            edging = (bool)stream.ReceiveNext();
        }
    }

    // Desynced until told otherwise (used to freeze tanks on the win screen).
    public void Desync()
    {
        Desync(-1);
    }

    public void BumpDesync(int bumperID, float time)
    {
        // Restarting cancels any blend in progress and removes its predictor, so only one blend
        // runs at a time.
        if (desyncLerp != null) StopCoroutine(desyncLerp);
        Destroy(currentPredictor);
        desyncLerp = StartCoroutine(DesyncLerp(bumperID, time));
    }

    IEnumerator DesyncLerp(int bumperID, float lerpTime)
    {
        
        // Desynced mode with a non-kinematic body lets local physics carry the bump response.
        lerpRate = desyncLerpStart;
        currentSyncMode = SyncMode.desynced;

        //Turn off kinematic so the player can be influenced by the bump
        rb.isKinematic = false;

        // The blend time is capped, and the coroutine then waits one round trip to the bumper
        // before blending toward received packets.
        lerpTime = Mathf.Min(lerpTime, maxBumpLerpTime);
        float latency = NetworkManager.GetRoundTrip(bumperID);
        
        yield return new WaitForSeconds(latency);

        currentSyncMode = SyncMode.partialSynced;

        // Until a packet arrives, the received pose is the current transform.
        Vector3 recievedPos = transform.position;
        float recievedRot = transform.rotation.eulerAngles.z;

        // The predictor starts with the current velocity and serves as the starting point of the
        // blend.
        currentPredictor = Instantiate(predictorPrefab, transform.position, transform.rotation);
        currentPredictor.GetComponent<Rigidbody2D>().velocity = rb.velocity;

        float timer = 0;

        while (timer < lerpTime)
        {
            if(packetList.Count > 0)
            {
                recievedPos = new Vector3(packetList[0].position.x, packetList[0].position.y, player.zOffset);     
                recievedRot = packetList[0].rotation;
            }


            // Example: lerpTime 0.5 with fixedDeltaTime 0.02 gives 25 steps; at timer 0.25 the
            // percentage is 0.5, so the target sits halfway between predictor and received pose
            // and lerpRate sits halfway between start and end. A lerpTime of zero or less skips
            // the loop.
            float percentage = timer / lerpTime;

            lerpRate = desyncLerpStart + (desyncLerpEnd - desyncLerpStart) * percentage;
            
            if(currentPredictor)
            {
                targetPos = Vector2.Lerp(currentPredictor.transform.position, recievedPos, percentage);
                targetRotation = Quaternion.Slerp(currentPredictor.transform.rotation, Quaternion.Euler(0, 0, recievedRot), percentage);
            }
            else
            {
                // If the predictor is gone, the target jumps straight to the received pose.
                targetPos = recievedPos;
                targetRotation = Quaternion.Euler(0, 0, recievedRot);
            }

            timer += Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }

        Destroy(currentPredictor);
        currentSyncMode = SyncMode.synced;

        lerpRate = defaultLerpRate;
    }

    protected override void Update()
    {

        // Only remote copies in online play are driven here; the owner and offline play return at
        // once.
        if(photonView.isMine || !NetworkManager.Online())
        {
            return;
        }

        // Per-frame interpolation runs only when FixedUpdate is not doing it, so each frame
        // interpolates on one path only.
        if(!interpolateFixed)
        {
            TrimPacketList();
            bool isOnWire = touchingWire;
            Interpolate(snapping, isOnWire, false);


            snapping = false;
        }
  

        CheckForDead();

        bool owned = player && (player.active || EndgameManager.instance || GameManager.LobbyActive());

        // The flip animation starts when the local facing differs from the owner's, and not while
        // a flip is already running, so it is not restarted mid-flip.
        if (owned && !player.flipping && player.Flipped() != facingLeft)
            player.StartCoroutine("flipAnimation");

        UpdateVisuals();
    }

    private void FixedUpdate()
    {

        if(photonView.isMine || !NetworkManager.Online())
        {
            return;
        }

        // Traces each fixed step's movement in red for 8 seconds in the scene view.
        Debug.DrawLine(previousPos, transform.position, Color.red, 8f);

        previousPos = transform.position;

        interpolateFixed = player.ground.touchingWater_online;

        if(interpolateFixed)
        {
            TrimPacketList();

            bool isOnWire = touchingWire;
            Interpolate(snapping, isOnWire, true);

            snapping = false;
        }
    }

    void CheckForDead()
    {
        // Both sentinels must be replaced and the player not yet dead, so the death runs once.
        if (killedBy != -2 && killType > -1 && !player.dead)
            player.DiePrivate(killType, killedBy, false, true, 0, 0);
    }

    private void OnDestroy()
    {
        player.StopInputBasedSound();
    }


    void UpdateJetpack()
    {
        //Should be false already but just in case
        if((wasJetpacking && !jetpacking) || player.dead || SceneLoader.loading)
        {
            jetpacking = false;
            if(player.jetpackSFX != null) player.jetpackSFX.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
        else if(!wasJetpacking && jetpacking)
        {
            // When jetpacking starts, the sound begins at the normalized position of this object.
            if(player.jetpackSFX != null)
            {
                player.jetpackSFX.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
                player.jetpackSfxParam.setValue(1);
                player.jetpackSFX.start();
            }
        }

        player.viewUtil.SetJetpackEmitter(jetpacking);
        wasJetpacking = jetpacking;
    }

    void UpdateAim()
    {
        // Airborne copies aim at 90; grounded ones aim at 0 unless fire is held, in which case the
        // target angle is left unchanged.
        if (!grounded)
            player.targetAngle = 90;
        else if (!player.fireHeld)
            player.targetAngle = 0;
    }

    void UpdateVisuals()
    {
        if (player.viewUtil != null) 
        {
            player.viewUtil.UpdateEmitters();
            player.viewUtil.cannonAnim.SetBool("edging", edging);

            // The owner reads its particle setting from the view; remote copies push the received
            // value into the view.
            if (photonView.isMine)
            {
                particleSetting = player.viewUtil.particleSetting;
            }
            else
            {
                player.viewUtil.particleSetting = particleSetting;
            }
            if (player.IsGrounded())
            {
                if(player.IsSticky())
                {
                    if(exhaustEmitting && !player.flipping) player.viewUtil.exhaustEmitter.Emit(2);
                    

                    // Engine sound scales with speed divided by 12; for example, a speed of 6
                    // gives 0.5.
                    player.SetEngineSound(player.GetVelocity().magnitude / 12f);
                
                }
            }
            //player is in the air, stop normal movement sounds
            else if(!player.IsGrounded())
            {
                player.SetEngineSound(0);
            }

            // Grounded but not sticky runs the slippy loop and mutes the engine, overriding any
            // value set above.
            if (player.IsGrounded() && !player.IsSticky())
            {
                player.SlippyLoopIncrease();
                player.SetEngineSound(0);
            }
            else
                player.SlippyLoopDecrease();

            if (!player.IsSticky())
            {
                // Tracks ease toward minus twice the absolute horizontal input times the track
                // multiplier, at half the usual lerp coefficient.
                player.viewUtil.megaTracks.speed = Mathf.Lerp(player.viewUtil.megaTracks.speed, -Mathf.Abs(player.data.controls.GetHorizontalAxis()) * player.viewUtil.trackSpeedMultiplier * 2,
                Time.deltaTime * player.viewUtil.trackLerpToZeroCoefficient/2);
            }

            UpdateJetpack();
        }
    }

    [PunRPC]
    void Glomp(Vector2 normal, float vel)
    {
        // The RPC only schedules the effect; DelayedGlomp plays it after glompDelay, and only if
        // the player and its view still exist.
        IEnumerator delayedFX = DelayedGlomp(normal, vel);
        StartCoroutine(delayedFX);
    }

    IEnumerator DelayedGlomp(Vector2 normal, float vel)
    {
        yield return new WaitForSeconds(glompDelay);

        if (player && player.viewUtil)
            player.viewUtil.GlompFX(normal, vel);
    }


    #region ship stealing
    public void StealPlayer(float seconds)
    {
        // Only the first steal records the owner, so chained steals still return the view to the
        // original owner.
        if (returnToOwner == -1)
            returnToOwner = photonView.ownerId;
        
        lastStolen = Time.time;
        stolenForTime = seconds;

        Debug.Log("Stealing player");
        currentSyncMode = SyncMode.desynced;
                                                                                                                                      
        //Transfer ownership
        photonView.TransferOwnership(PhotonNetwork.player);

        player.UpdateKinematic();
        player.UpdateDrag();

        // The string-based stop and start restart the return timer, so only one return wait runs.
        StopCoroutine("ReturnToOriginalOwner");
        StartCoroutine("ReturnToOriginalOwner");
    }

    IEnumerator ReturnToOriginalOwner()
    {
        // Polls every frame and re-reads lastStolen, so a new steal during the wait extends it.
        while(Time.time - lastStolen < stolenForTime)
        {
            yield return null;
        }

        // The view goes back to synced and is returned only when an owner was recorded.
        if (returnToOwner != -1)
        {
            Debug.Log("Returning player to owner");
            currentSyncMode = SyncMode.synced;
            photonView.TransferOwnership(returnToOwner);
        }
    }
    #endregion

    public void Snap()
    {
        snapping = true;
    }

    /// <summary>
    /// A CircleCast with zero direction and distance acts as an overlap test of radius 5 at the
    /// current position; it is true when it hits a collider in the given layer mask.
    /// </summary>
    bool touchingWire { get { return Physics2D.CircleCast(transform.position, 5, Vector2.zero, 0, 26).collider; } }

    void OnDrawGizmos()
    {
        // During a bump blend, draws the predictor in yellow and the oldest queued packet in blue.
        if (currentPredictor)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawSphere(currentPredictor.transform.position, 2);

            if (packetList.Count > 0)
            {
                Gizmos.color = Color.blue;
                Gizmos.DrawSphere(packetList[0].position, 2);
            }
        }
    }
}
