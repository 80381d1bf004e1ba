/*
 * A physics ball that, once claimed by a player, drains the health of other players inside its
 * trigger and kills them when it reaches zero. A direct hit goes through Trigger, which is
 * broadcast over Photon when online and run locally otherwise. TriggerPrivate then starts a timed
 * mega state and recolours the ball to the new owner. Each frame Update forces the inert state
 * while there is no owner, and UpdateState turns that into EndHam, which clears targets and resets
 * the owner. Trigger callbacks fill targetPlayers, which Update drains and LightningBolt reads to
 * draw arcs. A looping FMOD event follows the owner and mega state through two parameters.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon;
using FMODUnity;

public class LightningBall : PhysicsObject, IExplodable
{
    [HideInInspector]
    public int owner = -1;

    public SpriteRenderer border;
    public MeshRenderer noiseRenderer;
    public SpriteRenderer center;

    //Particles
    public ParticleSystem idle;
    public ParticleSystem ham;

    /// <summary>
    /// Not assigned anywhere in this class.
    /// </summary>
    ParticleSystem.MainModule main;

    /// <summary>
    /// Particle module handles are wrappers around the live system, so assigning colours to them in
    /// SetOwner changes the running particles.
    /// </summary>
    ParticleSystem.TrailModule hamTrail;
    public ParticleSystem ham2;
    ParticleSystem.MainModule ham2Main;
    public ParticleSystem pulse;
    public MegaLightning megaLightning;
    [HideInInspector]
    public Animator lightningAnim;

    public CircleCollider2D trigger;

    /// <summary>
    /// Impulse applied each physics step to jelly reference points inside the trigger, pulling them
    /// toward the ball centre.
    /// </summary>
    float balloonPullForce = 0.2f;
    /// <summary>
    /// Seconds of continuous contact needed to drain one unit of health; see Update.
    /// </summary>
    public float killTime = 0.8f;

    [HideInInspector]
    public List<Player> targetPlayers;
    Player mostRecentTarget;

    private const string endHam = "EndHam";

    public Color defaultColor;

    /// <summary>
    /// Captures the noise renderer's properties as they are at Start, so SetOwner(-1) can restore
    /// the unowned look.
    /// </summary>
    MaterialPropertyBlock defaultMPB;
    MaterialPropertyBlock newMPB;
    bool superOwner;

    public float minDragVelocity;
    float defaultDrag;
    Vector3 driftVector;

    public enum LightningState
    {
        inert,
        lightning,
        megaLightning
    }
    public float fizzleShellForce;
    public float megaLightningTime;

    [HideInInspector]
    public LightningState currentState;

    FMOD.Studio.EventInstance teslaBallStatic;
    FMOD.Studio.ParameterInstance staticMod;
    FMOD.Studio.ParameterInstance megaMod;

    public float fizzlePlayerBoopForce;
    public float fizzlePlayerStunTime;
    public GameObject[] fizzles;

    const string hamSTRING = "Ham";
    const string player = "Player";
    const string kill = "Kill";
    const string bump = "Bump";

    protected override void Awake()
    {
        base.Awake();

        // Recorded once here so UpdateDrag can switch back to it after zeroing drag.
        defaultDrag = rb.drag;

        // Created in Awake because Start's EndHam call clears this list.
        targetPlayers = new List<Player>();
        lightningAnim = GetComponent<Animator>();
    }

    private void Start()
    {
        //assemble the default material property block

        defaultMPB = new MaterialPropertyBlock();
        // Must be read before any SetOwner call replaces the block on the renderer.
        noiseRenderer.GetPropertyBlock(defaultMPB);

        newMPB = new MaterialPropertyBlock();

        //assemble some useful particle + trail modules

        ham2Main = ham2.main;
        // The module handles and property blocks must exist before the SetOwner(-1) below, which
        // writes to them.
        hamTrail = ham.trails;

        //initlize defaultOwner

        SetOwner(-1);

        //Setup Electricity Sound

        teslaBallStatic = FMODUnity.RuntimeManager.CreateInstance("event:/TeslaBall_Static");
        teslaBallStatic.getParameter("proxMod", out staticMod);
        teslaBallStatic.getParameter("megaState", out megaMod);
        // Both parameters start at zero, which matches an unowned, non-mega ball; Update and
        // ActivateMegaLightning change them later.
        staticMod.setValue(0);
        megaMod.setValue(0);
        teslaBallStatic.start();

        EndHam();
    }


    public override void ClingShotRecoil(Vector3 dir, float dot, Vector3 pos, int player, float multiplier)
    {
        base.ClingShotRecoil(dir, dot, pos, player, multiplier);
    }

    public override void AddLatentGravity(Vector3 pos, int playerNum)
    {
        base.AddLatentGravity(pos, playerNum);

        // Latent gravity from a player other than the owner claims an unowned ball as a direct
        // hit, passing playerLanded true so no pulse plays. From the current owner it restarts the
        // mega timer instead.
        if (owner != playerNum)
        {
            if (owner == -1)
            {
                Trigger(ExplosionScript.ExplosionType.DirectHit, playerNum, true);
            }
            superOwner = true;

        }
        else
        {
            ActivateMegaLightning();
        }
    }

    /// <summary>
    /// Empty override, so the base ownership logic does not run for this object; ownership goes
    /// through SetOwner instead.
    /// </summary>
    public override void SetOwnership(int player, bool mega = false, bool testBalloon = true)
    {
    }

    public void SetOnlineOwner(int player)
    {
        if (photonView && NetworkManager.Online())
        {
            photonView.RPC("SetOnlineOwnerPrivate", PhotonTargets.All, player);
        }
    }

    [PunRPC]
    void SetOnlineOwnerPrivate(int player)
    {
        // Runs on every client. Photon ownership moves to this client only if more than 0.3 s have
        // passed since lastSwappedOwner, the named player is controlled here, and
        // NonLocalPlayerStanding returns false.
        if (photonView && NetworkManager.Online() && Time.time - lastSwappedOwner > 0.3f)
        {
            PlayerData localPlayer = GameManager.instance.GetPlayer(player);

            if (localPlayer && localPlayer.photonView.isMine && !NonLocalPlayerStanding())
            {
                photonView.TransferOwnership(PhotonNetwork.player);
            }
        }
    }

    public void Trigger(ExplosionScript.ExplosionType type, int player, bool playerLanded)
    {
        Debug.Log("Trigger!!");
        // Only direct hits count, and none while mega is active, so the ball cannot be taken over
        // during the mega window.
        if (type == ExplosionScript.ExplosionType.DirectHit && currentState != LightningState.megaLightning)
        {
            if (NetworkManager.Online())
            {
                photonView.RPC("TriggerPrivate", PhotonTargets.All, player, playerLanded);
            }
            else
            {
                TriggerPrivate(player, playerLanded);
            }
        }
    }

    public void Trigger(ExplosionScript.ExplosionType type, int player)
    {
        Trigger(type, player, false);
    }

    [PunRPC]
    void TriggerPrivate(int player, bool playerLanded)
    {
        // playerLanded suppresses only the pulse; mega activation and the owner change happen
        // either way.
        anim.SetTrigger(bump);

        if (!playerLanded)
        {
            pulse.Play();
        }

        ActivateMegaLightning();
        SetOwner(player);
    }

    public void SetOwner(int player)
    {
        PlayerData p = GameManager.instance.GetPlayer(player);
        // Whoever the new owner is gets regeneration re-enabled, undoing the block placed while
        // they stood in the field.
        if (p && p.player)
        {
            GameManager.instance.GetPlayer(player).player.SetCanRegenerate(true, true);
        }

        owner = player;

        if (player > -1 && p)
        {
            Color c = p.GetGlowColor();
            border.color = c;
            // The noise tint is the glow colour at 20%, the centre at 150% and the particle trails
            // at 50%. For example, a glow of (1, 0.5, 0) gives a noise tint of (0.2, 0.1, 0) and a
            // trail colour of (0.5, 0.25, 0).
            newMPB.SetColor("_Color", c * 0.2f);
            noiseRenderer.SetPropertyBlock(newMPB);
            center.color = c * 1.5f;
            hamTrail.colorOverLifetime = new ParticleSystem.MinMaxGradient(c / 2);
            ham2Main.startColor = new ParticleSystem.MinMaxGradient(c / 2);
            megaLightning.lr.startColor = c;
            megaLightning.lr.endColor = c;
            // Every owner change also tries to take Photon ownership; see SetOnlineOwnerPrivate.
            SetOnlineOwner(player);
        }
        else
        {
            // Only the border, centre and noise return to defaults; particle and line colours keep
            // the last owner's colour until the next claim.
            border.color = defaultColor;
            center.color = defaultColor;
            noiseRenderer.SetPropertyBlock(defaultMPB);
        }
    }

    protected override void EndOwnership()
    {
        oldOwner = ownedByPlayer;
        ownedByPlayer = -1;
        EndHam();
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        UpdateDrag();

        // Saved after the physics step so OnCollisionEnter2D can reflect the velocity the ball had
        // before the contact changed it.
        prevVelocity = rb.velocity;
    }

    private void UpdateDrag()
    {
        // Below minDragVelocity drag is set to zero, so a slow ball keeps drifting instead of
        // settling to rest.
        if (rb.velocity.magnitude > minDragVelocity)
        {
            rb.drag = defaultDrag;
        }
        else
        {
            rb.drag = 0;
        }
    }

    private void Update()
    {
        // With no owner the state is forced to inert every frame, so UpdateState calls EndHam each
        // frame until someone claims the ball.
        if (owner != -1)
        {
            staticMod.setValue(.8f);
        }
        else
        {
            currentState = LightningState.inert;

            staticMod.setValue(0);
        }

        UpdateState();

        for (int i = 0; i < targetPlayers.Count; i++)
        {
            if (targetPlayers[i] != null)
            {
                if (owner != targetPlayers[i].data.playerNum)
                {
                    // Only players controlled on this client take damage, so each player is
                    // damaged on exactly one machine. The loss per second is 1/killTime, so with
                    // killTime 0.8 one unit of health is gone after 0.8 s in the field.
                    if (targetPlayers[i].data.mine)
                    {
                        targetPlayers[i].LoseHealth(Time.deltaTime / killTime, owner, true);
                        if (targetPlayers[i].health <= 0 &&
                        !targetPlayers[i].dead)
                        {
                            Kill(targetPlayers[i]);
                            CheckAchievement();

                            RuntimeManager.PlayOneShot(("event:/TeslaBall_Ground"), MusicManager.instance.normalizeSoundPosition(transform.position));
                        }
                    }
                }
                else
                {
                    // The owner found in the list is released and its slot set to null rather than
                    // removed, so the list keeps its length until EndHam clears it.
                    targetPlayers[i].SetCanRegenerate(true, false);
                    targetPlayers[i] = null;
                    idle.Stop();
                    ham.Play();
                    ham2.Play();
                }
            }
        }

        teslaBallStatic.set3DAttributes(RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
    }

    /// <summary>
    /// The lightning and mega branches do the same work; the two states differ only in
    /// megaLightning.active, set at the end.
    /// </summary>
    void UpdateState()
    {
        if (currentState == LightningState.inert)
        {
            EndHam();
        }
        else if (currentState == LightningState.lightning)
        {
            idle.Stop();

            if (!ham.isPlaying)
            {
                ham.Play();
                ham2.Play();
            }

            lightningAnim.SetBool(hamSTRING, true);
            trigger.enabled = true;
        }
        else if (currentState == LightningState.megaLightning)
        {
            idle.Stop();

            if (!ham.isPlaying)
            {
                ham.Play();
                ham2.Play();
            }

            lightningAnim.SetBool(hamSTRING, true);
            trigger.enabled = true;
        }

        megaLightning.active = currentState == LightningState.megaLightning;
    }

    void ActivateMegaLightning()
    {
        // Cancelling first means a repeat activation restarts the full megaLightningTime instead
        // of leaving an earlier pending cancel to end mega early.
        CancelInvoke("CancelMegaLightning");
        Debug.Log("Activate Mega Lightning");
        currentState = LightningState.megaLightning;
        megaLightning.Activate();
        megaMod.setValue(1);

        Invoke("CancelMegaLightning", megaLightningTime);
    }

    void CancelMegaLightning()
    {
        // Falling back to lightning rather than inert keeps the ball owned and damaging after mega
        // ends.
        currentState = LightningState.lightning;
        megaMod.setValue(0);
    }

    public void CheckAchievement()
    {
        if (owner > -1 && GameManager.instance.GetPlayer(owner).mine && GameManager.instance.GetPlayer(owner).player != null)
        {
            if (GetStandingPlayers().Contains(GameManager.instance.GetPlayer(owner)))
            {
                Debug.LogError("LOVE THE BALL");
                AchievementManager.instance.TriggerAchievement("Stop Worrying and Love the Ball", 1);
            }
        }
    }

    void EndHam()
    {
        // Also calls SetOwner(-1) and empties targetPlayers. This is the common reset used by
        // Start, EndOwnership and the inert state.
        superOwner = false;
        idle.Play();
        ham.Stop();
        ham2.Stop();
        trigger.enabled = false;
        SetOwner(-1);
        targetPlayers.Clear();

        lightningAnim.SetBool(hamSTRING, false);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        Player player = other.GetComponent<Player>();

        // Entering a live field blocks regeneration and pauses the trail particles while a victim
        // is attached; OnTriggerExit2D and Update undo both.
        if (CanAddToTargetPlayers(player) && !targetPlayers.Contains(player))
        {
            targetPlayers.Add(player);
            player.SetCanRegenerate(false, false);
            ham.Stop();
            ham2.Stop();
        }
    }

    public void BoopStandingPlayers()
    {
        anim.SetTrigger(bump);
        pulse.Play();

        foreach (PlayerData pd in GetStandingPlayers())
        {
            if (pd.player)
            {
                pd.player.rb.AddForce(pd.player.transform.up * fizzlePlayerBoopForce, ForceMode2D.Impulse);
                pd.player.GetStunned(fizzlePlayerStunTime, true);
            }
        }
    }

    public bool CanAddToTargetPlayers(Player p)
    {
        if (p == null){ return false; }
        if (p.data == null) { return false; }
        if (owner == -1)
        {
            return false;
        }
        if (p.data.playerNum == owner)
        {
            return false;
        }
        // Rejects a teammate of the owner only when teams are active and friendly fire is off.
        // Every other non-null, non-owner player is accepted, because both remaining paths return
        // true.
        if (ModManager.TeamsActive() && !ModManager.ModActive(ModManager.Mod.FriendlyFire) && GameManager.instance.GetPlayer(p.data.playerNum).team == GameManager.instance.GetPlayer(owner).team)
        {
            //Player is on the same team
            return false;
        }
        if (!(ModManager.TeamsActive()) || ModManager.ModActive(ModManager.Mod.FriendlyFire))
        {
            //ACTUAL FFA
            return true;
        }

        return true;
    }

    void OnTriggerStay2D(Collider2D other)
    {
        if (other.GetComponent<JellySpriteReferencePoint>())
        {
            // The direction is from the point toward the ball centre, normalised, so the pull does
            // not grow with distance.
            other.GetComponent<Rigidbody2D>().AddForce((transform.position - other.transform.position).normalized * balloonPullForce, ForceMode2D.Impulse);
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        Player player = other.GetComponent<Player>();

        // Leaving the field restores regeneration and restarts the trail particles.
        if (targetPlayers.Contains(player) && player != null)
        {
            player.SetCanRegenerate(true, true);
            targetPlayers.Remove(player);
            idle.Stop();
            ham.Play();
            ham2.Play();
        }
    }

    public override void RemovePlayer()
    {
        superOwner = false;
    }

    public bool CanFizzleShell(ShellScript shell)
    {
        // Shells are fizzled only while mega is active.
        if (currentState != LightningState.megaLightning)
        {
            return false;
        }

        return true;
    }

    protected override void OnCollisionEnter2D(Collision2D other)
    {
        ShellScript s = other.gameObject.GetComponent<ShellScript>();

        if (s)
        {
            if (sound)
            {
                sound.OnHitShell();
            }
        }

        //Bumpers or Walls
        else if (other.gameObject.layer == 18 || other.gameObject.layer == 19)
        {
            // Small bumps under a relative speed of 3 do not animate or spark, but the ball is
            // still reflected.
            if (other.relativeVelocity.magnitude > 3f)
            {
                lightningAnim.SetTrigger(bump);

                ParticleManager.instance.spawnBumpSpark(other.contacts[0].point, 20);

                if (sound)
                {
                    sound.OnHitGround(other.relativeVelocity.magnitude);
                }
            }

            // Mirrors the pre-contact velocity about the contact normal, keeping speed. For
            // example, (4, -2) hitting a floor with normal (0, 1) leaves at (4, 2).
            Vector2 reflective = Vector2.Reflect(prevVelocity, other.contacts[0].normal);
            rb.velocity = reflective;
        }

        else if(rb != null)
        {
            if (other.relativeVelocity.magnitude > 10f)
            {
                ParticleManager.instance.spawnBumpSpark(other.contacts[0].point, 20);
            }
        }
    }

    public void FizzleShell(ShellScript script, Vector3 pos, Vector2 normal)
    {
        int owner;

        if (script.daddy)
        {
            owner = script.daddy.playerNum;
        }
        else
        {
            owner = -1;
        }

        // Points from the shell to the ball, so the impulse pushes the ball away from the shell.
        Vector2 dir = (transform.position - script.transform.position).normalized;

        AddForce(dir * fizzleShellForce, script.transform.position, ForceMode2D.Impulse);

        {
            // The team ID picks the fizzle prefab, clamped into the array. A shell with no parent
            // gives -1, which becomes 0; team 5 with four prefabs becomes index 3.
            GameObject f = Instantiate(fizzles[Mathf.Clamp(script.daddy ? script.daddy.GetTeamID() : -1, 0, fizzles.Length - 1)], pos, Quaternion.identity);
            f.transform.forward = normal;
            RuntimeManager.PlayOneShot(("event:/TeslaBall_Fizzle"), MusicManager.instance.normalizeSoundPosition(transform.position));
            BoopStandingPlayers();
        }
    }

    public override void GenericForce(Vector2 point, Vector2 dir, int player)
    {
        ExplosionForce(point, dir, player);
        Trigger(ExplosionScript.ExplosionType.DirectHit, player);
    }

    void Kill(Player p)
    {
        // The kill is credited to the current owner.
        p.Die(Player.ReasonForDeath.Lightning, owner, false, true, 0f, false, 0);
        idle.Stop();
        ham.Play();
        ham2.Play();
    }

    void OnDestroy()
    {
        // Fades out and then releases the looping instance so it does not keep playing after the
        // ball is gone.
        teslaBallStatic.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        teslaBallStatic.release();
    }
}
