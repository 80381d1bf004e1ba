/*
 * Sets off one explosion when the object starts: it takes the owner's player number and team, sets
 * killRadius to zero unless a splash-type mod is on, and queues its own destruction. Unless
 * visualsOnly is set, CastExplosions runs one circle query over boopLayers and sends each collider
 * to a handler by kind: shells clash, players are pushed or stunned and killed inside killRadius,
 * and physics objects, foliage, rotating blocks and destructible terrain each get their own
 * effect. A shell clash makes CastExplosions return true, which suppresses the particle burst.
 * AirDistort animates the light and distortion sprites while the effect lasts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ExplosionScript : MonoBehaviour
{

    /// <summary>
    /// Passed to IExplodable.Trigger: BoopRadius for any hit inside boopRadius, KillRadius when the
    /// closest point is within killRadius, and DirectHit as well for shellllless explosions hitting
    /// physics objects.
    /// </summary>
    public enum ExplosionType { DirectHit, KillRadius, BoopRadius }

    public PlayerData daddy;
    public PlayerData secondDaddy;

    public ShellScript shellFather;

    /// <summary>
    /// Stays -1 when there is no owner; handed to IExplodable.Trigger and
    /// PhysicsObject.ExplosionForce as the responsible player.
    /// </summary>
    int daddysPlayerNum = -1;
    /// <summary>
    /// Team index used to colour the particle burst; 2 is kept when there is no owner.
    /// </summary>
    [HideInInspector]
    public int daddyID = 2;

    public float particleScale = 1;
    public float lightIntensity = 0.2f;
    public float lightDecaySpeed = 1;

    public float pushForce;
    public float pushUpwardForce;

    public float airDistortionStrength = 0.2f;
    public float airDistortGrowMultiplier = 3;

    public float boopRadius;
    public float killRadius;

    public float maxStunTime;
    public float rotationForce;

    public LayerMask boopLayers;
    public LayerMask killBlockLayers;

    CircleCollider2D[] colliders;

    public SpriteRenderer light;

    public AnimationCurve boopCurve;

    public SpriteRenderer airDistortion;
    public float airDistortionDelay;
    public float maxAirDistortionSize = 0.65f;

    public bool shellllless;
    public bool stunPlayers;
    public bool hideParticle;
    public bool visualsOnly;
    public bool landmine;

    int shellInstanceID;
    public int size;

    public bool ownerImmuneFromStun;

    [HideInInspector]
    public bool skipped;
    [HideInInspector]
    public bool charged;

    public bool deadlyToSelf;

    /// <summary>
    /// Indexed by the target's playerNum (0 to 3), so an owned explosion pushes and stuns each
    /// player at most once.
    /// </summary>
    bool[] alreadyBooped = new bool[4];

    const string strength = "_Strength";
    const string physicsObject = "PhysicsObject";
    const string player = "Player";
    public const string background = "Background";
    const string shell = "Shell";

    void Start()
    {
        if (daddy != null) {
            daddysPlayerNum = daddy.playerNum;
            daddyID = daddy.GetTeamID();
        }

        // Without splash damage the explosion only pushes; player kills in CastExplosions also
        // require killRadius > 0.
        if (!splashActive)
            killRadius = 0;

        StartCoroutine(Despawn());

        // Lets the owner be killed by their own blast, but only when StickyShells is active for
        // the owner and Suicides is on globally.
        deadlyToSelf = PlayerData.ModActive(ModManager.Mod.StickyShells, daddy) && ModManager.ModActive(ModManager.Mod.Suicides);

        if (!visualsOnly) {

            RaycastHit2D[] rayHits = Physics2D.CircleCastAll(transform.position, 2, Vector3.zero);
            GameObject[] hitArray = new GameObject[rayHits.Length];

            for (int i = 0; i < rayHits.Length; i++) {
                hitArray[i] = rayHits[i].collider.gameObject;
            }

            // The particle burst is skipped when CastExplosions reports a shell clash; an unowned
            // explosion uses team 2.
            if (!CastExplosions()) {
                if (!hideParticle) {
                    if (daddy != null)
                        ParticleManager.instance.spawnExplosion(transform.position, daddyID, particleScale);
                    else
                        ParticleManager.instance.spawnExplosion(transform.position, 2, particleScale);

                }

            }
            if (ExplosionInfluencedBehaviour.instance != null) {

                ExplosionInfluencedBehaviour.instance.Explode();
            }
            if (NeonHandler.instance != null)
            {
                NeonHandler.instance.Explode();
            }
        }

        // Must be started after Start sets up the rest, because the coroutine hides the sprite at
        // once and only shows it after airDistortionDelay.
        if (airDistortion != null)
            StartCoroutine(AirDistort());

    }

    /// <summary>
    /// True when the owner has SplashDamage or StickyShells; the owner may be null and is passed
    /// straight to PlayerData.ModActive.
    /// </summary>
    public bool splashActive {
        get {
            return PlayerData.ModActive(ModManager.Mod.SplashDamage, daddy) || PlayerData.ModActive(ModManager.Mod.StickyShells, daddy);
        }
    }

    /// <summary>
    /// Grows the light and the distortion sprite from scale 1 to boopRadius * maxAirDistortionSize
    /// while fading both out. t rises by airDistortGrowMultiplier per second, so a multiplier of 3
    /// lasts about a third of a second. With boopRadius 10 and the default 0.65, the end scale is
    /// 6.5.
    /// </summary>
    IEnumerator AirDistort()
    {
        airDistortion.gameObject.SetActive(false);
        if (airDistortionDelay > 0) {
            yield return new WaitForSeconds(airDistortionDelay);
        }
        airDistortion.gameObject.SetActive(true);

        Vector3 initScale = new Vector3(1, 1, 1);
        Vector3 finalSclae = new Vector3(boopRadius * maxAirDistortionSize, boopRadius * maxAirDistortionSize, boopRadius * maxAirDistortionSize);

        float t = 0;
        MaterialPropertyBlock mpb = new MaterialPropertyBlock();

        airDistortion.GetPropertyBlock(mpb);
        // Gives the light a random spin so repeated explosions do not look alike.
        light.transform.Rotate(0, 0, GameManager.instance.RandomFloat() * 360);

        while (t < 1) {

            light.transform.localScale = Vector3.Lerp(initScale, finalSclae, t);
            light.color = new Color(1, 1, 1, (1 - t) * lightIntensity);

            airDistortion.transform.localScale = Vector3.Lerp(initScale, finalSclae, t);
            mpb.SetFloat(strength, (1 - t) * airDistortionStrength);
            airDistortion.SetPropertyBlock(mpb);

            t += Time.deltaTime * airDistortGrowMultiplier;
            yield return null;
        }
        // The loop stops while t is still just under 1, so alpha and strength are forced to zero
        // here to leave nothing visible.
        light.color = new Color(1, 1, 1, 0);
        mpb.SetFloat(strength, 0);
        airDistortion.SetPropertyBlock(mpb);
    }

    bool CastExplosions()
    {
        // With a zero direction and zero distance this acts as an overlap test of the whole
        // boopRadius circle.
        RaycastHit2D[] rayHits = Physics2D.CircleCastAll(transform.position, boopRadius, Vector3.zero, 0, boopLayers);
        bool clashed = false;

        // Shell-less, non-landmine blasts first clash every shell within killRadius. If any clash
        // happens, the method returns at once and nothing else in range is pushed or killed.
        if (shellllless && !landmine) {
            foreach (RaycastHit2D x in rayHits) {
                if (x.collider.gameObject.CompareTag(shell)) {

                    // Distance is measured to the nearest point of the collider's bounds, so it is
                    // 0 when the centre lies inside them.
                    float distance = Vector2.Distance(transform.position, x.collider.bounds.ClosestPoint(transform.position));
                    if (distance <= killRadius) {
                        ShellScript shell = x.collider.gameObject.GetComponent<ShellScript>();
                        if (shell && daddy != null) {
                            shell.Clash(shell.daddy.GetTeamID(), daddy.GetTeamID(), shell.transform.position, shell.daddy.playerNum);
                            AchievementManager.instance.TriggerAchievement("Spirit Seer", 1, null);
                        }
                        clashed = true;
                    }
                }
            }
            if (clashed) {
                return true;
            }
        }

        // One object can own several colliders; this list makes sure each object is handled only
        // once per explosion.
        List<GameObject> checkedObjects = new List<GameObject>();
        foreach (RaycastHit2D hits in rayHits) {
            if (!checkedObjects.Contains(hits.collider.gameObject)) {
                checkedObjects.Add(hits.collider.gameObject);

                bool shellsClash = (PlayerData.ModActive(ModManager.Mod.Lobbers, daddy) || PlayerData.ModActive(ModManager.Mod.StickyShells, daddy)) && !visualsOnly && !landmine;
                if (hits.collider.gameObject.CompareTag(shell) && hits.collider.gameObject != gameObject && shellsClash) {
                    float distance = Vector2.Distance(transform.position, hits.collider.bounds.ClosestPoint(transform.position));
                    if (shellsClash && distance <= killRadius) {
                        ShellScript shell = hits.collider.gameObject.GetComponent<ShellScript>();
                        // A shell whose lobber or sticky lobber is active is passed over and does
                        // not clash.
                        if (shell.stickyLobber.gameObject.activeSelf || shell.lobber.gameObject.activeSelf) {
                            continue;
                        }
                        if (shell && daddy != null) {
                            shell.Clash(shell.daddy.GetTeamID(), daddy.GetTeamID(), shell.transform.position, shell.daddy.playerNum);
                        }
                        // The first shell clash ends the method, and any hits after it in rayHits
                        // are not processed.
                        return true;
                    }
                } else if (hits.collider.GetComponent<Player>() && !hits.collider.isTrigger || !TargetModeTarget.directHitOnly && hits.collider.GetComponent<TargetModeTarget>()) {

                    // With a second owner, the target is offered a boop for both owners, but
                    // alreadyBooped lets the first boop count only once.
                    if (secondDaddy) {
                        BoopHit(hits.collider.gameObject, daddy.playerNum);
                        BoopHit(hits.collider.gameObject, secondDaddy.playerNum);
                    } else if (daddy) {
                        BoopHit(hits.collider.gameObject, daddy.playerNum);
                    } else {
                        BoopHit(hits.collider.gameObject);
                    }

                    Vector3 point = hits.collider.bounds.ClosestPoint(transform.position);
                    float hitDis = Vector2.Distance(transform.position, point);

                    // A kill needs a clear line from the centre to the nearest point. Any collider
                    // on killBlockLayers in between shields the target, and the red debug line
                    // stays for 10 seconds.
                    if (hitDis <= killRadius && killRadius > 0) {
                        bool blocked = Physics2D.Linecast(transform.position, point, killBlockLayers);
                        Debug.DrawLine(transform.position, point, Color.red, 10);

                        if (!blocked) {
                            KillHit(hits.collider.gameObject);
                        }

                    }
                } else if (hits.collider.gameObject.tag == physicsObject) {
                    BoopPhysicsObject(hits.collider.gameObject, hits.point, hits.normal);

                    if (hits.collider.GetComponent(typeof(IExplodable)) as IExplodable != null) {
                        (hits.collider.GetComponent(typeof(IExplodable)) as IExplodable).Trigger(ExplosionType.BoopRadius, daddysPlayerNum);

                        Vector3 point = hits.collider.bounds.ClosestPoint(transform.position);
                        float hitDis = Vector2.Distance(transform.position, point);
                        if (hitDis <= killRadius) {
                            (hits.collider.GetComponent(typeof(IExplodable)) as IExplodable).Trigger(ExplosionType.KillRadius, daddysPlayerNum);
                            if (shellllless) {
                                (hits.collider.GetComponent(typeof(IExplodable)) as IExplodable).Trigger(ExplosionType.DirectHit, daddysPlayerNum);
                            }
                        }
                    }

                } else if (hits.collider.gameObject.tag == background) {
                    // When killRadius is 0, half of boopRadius stands in as the kill distance for
                    // foliage.
                    float compareKill = killRadius;
                    if (compareKill == 0) {
                        compareKill = boopRadius / 2;
                    }
                    // The third argument is 0 up to 3.3 units from the hit point, rises linearly,
                    // and reaches 1 at 15.3 units; for example, 9.3 units gives 0.5. The last
                    // argument says whether the foliage object's own position lies inside the kill
                    // distance.
                    hits.collider.gameObject.GetComponent<FoliageWaver>().ExplodeGrass(transform.position, compareKill, Mathf.Clamp01((Vector2.Distance(transform.position, hits.point) - 3.3f) / 12), Vector2.Distance(transform.position, hits.collider.gameObject.transform.position) < compareKill);
                } else if (hits.collider.GetComponent(typeof(IExplodable)) as IExplodable != null) {
                    (hits.collider.GetComponent(typeof(IExplodable)) as IExplodable).Trigger(ExplosionType.BoopRadius, daddysPlayerNum);

                    Vector3 point = hits.collider.bounds.ClosestPoint(transform.position);
                    float hitDis = Vector2.Distance(transform.position, point);
                    if (hitDis <= killRadius) {
                        (hits.collider.GetComponent(typeof(IExplodable)) as IExplodable).Trigger(ExplosionType.KillRadius, daddysPlayerNum);
                    }
                } else if (hits.collider.attachedRigidbody != null && hits.collider.attachedRigidbody.GetComponent<RotatingBlock>()) {
                    try {
                        // Strength falls linearly to zero at boopRadius. For example, a hit at a
                        // quarter of boopRadius with pushForce 2000 gives 0.75 * 2 = 1.5. Any
                        // exception here is caught so the remaining hits are still processed.
                        hits.collider.attachedRigidbody.GetComponent<RotatingBlock>().Explode(hits.point - (Vector2)transform.position, 1, hits.point, daddy.playerNum, Mathf.Clamp01(1 - (Vector2.Distance(hits.point, transform.position) / boopRadius)) * (pushForce / 1000));
                    } catch { }
                } else if (isMine) {
                    var debr = hits.collider.GetComponent<DestructibleColliderToMesh>();
                    if (debr) {
                        if (!NetworkManager.Online()) {
                            // Offline, the cut uses this object's PolygonCollider2D outline and
                            // its instance ID. Online, the request goes through NetworkManager
                            // together with size.
                            debr.Destruct(transform.position, killRadius, GetComponent<PolygonCollider2D>().points, GetInstanceID());
                            if (daddy) {
                                daddy.stats[PlayerData.Stat.snowCleared]++;
                            }
                        }
                        else {
                            int PlayerNUM = daddy ? daddy.playerNum : -1;
                            NetworkManager.instance.DestroyTerrain(transform.position, killRadius, PlayerNUM, size);
                        }
                    }
                }
            }

        }

        return false;
    }

    /// <summary>
    /// Waits three physics steps and then one second before destroying the object, which gives the
    /// coroutines and physics callbacks time to finish.
    /// </summary>
    IEnumerator Despawn()
    {
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();
        yield return new WaitForSeconds(1);
        Destroy(gameObject);
    }

    /// <summary>
    /// The stored ID is passed to Player.Die as shellCode and recorded on victims as
    /// killedByShellID.
    /// </summary>
    public void SetShellInstanceID(int x)
    {
        shellInstanceID = x;
    }

    /// <summary>
    /// Pushes, spins and stuns a player, scaling each effect by boopCurve at distance / boopRadius.
    /// A playerNum of -1 marks an unowned explosion and bypasses the once-per-player check.
    /// </summary>
    void BoopHit(GameObject obj, int playerNum = -1)
    {

        if (obj.tag == player) {
            Player player = obj.GetComponent<Player>();
            if (!player || !player.data)
                return;

            if (ownerImmuneFromStun) {
                if (player.data == daddy || player.data.IsFriendly(daddy)) {
                    return;
                }
            }

            if ((playerNum == -1) || (player.data.playerNum > -1 && player.data.playerNum < 4 && !alreadyBooped[player.data.playerNum])) {
                Rigidbody2D rb = obj.GetComponent<Rigidbody2D>();

                // Credits the exploding player as owner of the pushed player's momentum, unless
                // they are the same player.
                if (playerNum > -1 && playerNum != player.data.playerNum) {
                    player.SetOwnership(playerNum);
                }

                alreadyBooped[player.data.playerNum] = true;

                Vector3 push = obj.transform.position - transform.position;
                float distance = push.magnitude;
                push.Normalize();
                // Distance is measured to the player's pivot. For example, 5 units away with
                // boopRadius 10 scales pushForce by boopCurve at 0.5.
                push = push * pushForce * boopCurve.Evaluate(Mathf.Clamp01(distance / boopRadius));
                rb.AddForce(push);

                // This flips the field itself, so the spin direction carries over to later players
                // hit by the same explosion.
                if (GameManager.instance.Coinflip())
                    rotationForce = -rotationForce;
                rb.AddTorque(rotationForce);

                if (player.IsGrounded()) {
                    Vector3 upForce = player.transform.up * pushUpwardForce * boopCurve.Evaluate(Mathf.Clamp01(distance / boopRadius));
                    rb.AddForce(upForce);
                }

                player.BoopRumble();

                float stunTime = maxStunTime * boopCurve.Evaluate(Mathf.Clamp01(distance / boopRadius));
                // Without stunPlayers, the explosion's own player is only pushed, never marked
                // booped.
                if (stunPlayers) {
                    player.GetStunned(stunTime, true);
                } else if (player.data.playerNum != playerNum)
                    player.GetBooped(stunTime);
            }
        }
    }

    void BoopPhysicsObject(GameObject obj, Vector3 point, Vector3 normal)
    {
        if (obj.GetComponent<PhysicsObject>()) {
            obj.GetComponent<PhysicsObject>().ExplosionForce(point, normal, daddysPlayerNum);
        }
    }

    /// <summary>
    /// Kills a player or breaks a Target. A frozen player friendly to the owner is only unfrozen,
    /// and only on the client that owns them.
    /// </summary>
    void KillHit(GameObject obj)
    {
        if (obj.GetComponentInChildren<IceBlock>() != null) {
            IceBlock ice = obj.GetComponentInChildren<IceBlock>();
            if (ice.player && ice.player.data.IsFriendly(daddy) && ice.player.isMine) {
                ice.player.Unfreeze();
                return;
            }
        }

        if (obj.tag == player && !obj.GetComponent<Player>().dead) {
            // Only the client that owns the victim's PhotonView applies the kill, or any client
            // when offline.
            if (!NetworkManager.Online() || obj.GetComponent<PhotonView>().isMine) {
                Player playerScript = obj.GetComponent<Player>();

                if (daddy == null) {
                    playerScript.Die(Player.ReasonForDeath.Shot, -1);
                    CheckSkipAchievement();
                    return;
                }

                // Landmines may kill anyone. Other explosions spare the owner unless deadlyToSelf
                // is set, and need daddy.CanKill to agree.
                if (landmine || ((playerScript.data != daddy || deadlyToSelf) && playerScript.dead == false && daddy.CanKill(playerScript.data))) {
                    if (playerScript.data == daddy) {
                        playerScript.Die(Player.ReasonForDeath.Suicide, daddy.playerNum, shellCode: shellInstanceID);
                    } else {
                        bool killed = playerScript.Die(Player.ReasonForDeath.Shot, daddy.playerNum, shellCode: shellInstanceID);
                        // Die reports whether the player actually died; shell credit, kill counts
                        // and charge stats are updated only in that case.
                        if (killed) {
                            playerScript.data.killedByShellID = shellInstanceID;

                            if (shellFather)
                                shellFather.playersKilled++;

                            if (landmine) {
                                AchievementManager.instance.TriggerAchievement("Snow Problem", 1, null);

                            }

                            if (charged) {
                                Debug.Log("Charge hit!");
                                daddy.stats[PlayerData.Stat.chargeKills]++;
                            }
                        }

                    }
                    // Runs after any allowed kill attempt, even when Die returned false.
                    CheckSkipAchievement();

                    if (daddy.player) {
                        daddy.player.KillRumble();
                    }
                } else {
                    return;
                }
                return;
            }
        }
        // Reached only for non-players, players already dead, or players owned by another client.
        if (obj.GetComponent<Target>() != null) {
            obj.GetComponent<Target>().Break();
        }
    }

    void CheckSkipAchievement()
    {
        // Only fires for a skipped shot whose owner is the local player.
        if (skipped && daddy && daddy.mine)
            AchievementManager.instance.TriggerAchievement("Greazy Pete", 1, daddy);
    }

    /// <summary>
    /// Owner of the explosion's side effects: the owner's local flag, or the master when the
    /// explosion is unowned.
    /// </summary>
    bool isMine {
        get {
				if (daddy)
					return daddy.mine;
				else
					return NetworkManager.IsMaster();
			
        }
    }
}
