/*
 * Base behaviour for dynamic level props. Awake caches the Rigidbody2D, Animator and sound hooks,
 * and FixedUpdate applies a constant spin or torque. Player and weapon interactions (bumps, kicks,
 * landings, cling shot recoil, explosions, sticky gravity) become mass-scaled impulses, which are
 * routed to the jelly sprite when the object is a balloon reference point. Several of these also
 * record the acting player through SetOwnership, which GetOwner later reads. Conveyors push
 * touching bodies and players along the contact surface, and a master-side coin flip can reverse a
 * conveyor on all clients. In target mode the object is pinned at its start pose until the clock
 * runs.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

public class PhysicsObject : TreadnautsObject {

    //Physics Controller Object
    [HideInInspector] public Rigidbody2D rb;
    protected Animator anim;

    //Physics Variables
    public bool addForceAtPosition = false;
    public float rotationForce = 0;
    /// <summary>
    /// When nonzero, this overwrites the body's angular velocity every physics step, and
    /// rotationForce is then ignored.
    /// </summary>
    public float angularVelocity = 0f;
    public bool isConveyor = false;
    public bool randomizeConveyor = false;
    public float conveyorForce = 0;
    /// <summary>
    /// Overwritten in Awake with the world centre of mass minus the transform position.
    /// </summary>
    public Vector2 centerOfMass = Vector2.zero;

    public float playerBumpMultiplier = 5f;
    public float playerKickMultiplier = 1f;
    public float playerLandMultiplier = 2f;
    /// <summary>
    /// Blends the force point: 0 applies at the centre of mass (no torque), and 1 applies exactly
    /// at the contact point.
    /// </summary>
    [Range(0,1)]
    public float addForceThisMuchNearPosition = 1f;

    public float clingShotMultiplier = 35f;
    /// <summary>
    /// Scales the current velocity before a recoil impulse; 1 leaves it unchanged and 0.5 halves
    /// it.
    /// </summary>
    public float clingShotVelocityResetMultiplier = 1f;

    public float explosionMultiplier = 20f;

    public float playerGravStickyMultiplier = 2f;
    public float conveyorForcePhysicsObjectsMultiplier = 1f;


    protected PhysicsObjectEvents sound;

    /// <summary>
    /// Velocity from the end of the last FixedUpdate. By the time OnCollisionEnter2D runs,
    /// rb.velocity already includes the contact response, so bounce reflection uses this value
    /// instead.
    /// </summary>
    protected Vector2 prevVelocity = Vector2.zero;

    public bool conserveBounceMomentum = false;
    [Range(0, 1)]
    public float momentumConserved = 0.5f;

    public bool deadly = false;
    public float deadlyVelocity = 5f;

    //Physics Kinematic Sub-Object
    protected PhysicsObjectKinematic kinematicObject;

    //JellySprite Friendly Balloon Physics Sub-Object
    [HideInInspector] public JellySpriteReferencePoint balloon;

    //Misc
    public float randomizeRotation = 0f;
    /// <summary>
    /// Captured in Awake; the target-mode reset restores these values.
    /// </summary>
    private Vector3 startPos;
    private Quaternion startRot;

    //Animations
    string physicsObject = "PhysicsObject";
    string explosion = "explosion";
    

	// Update is called once per frame
	void LateUpdate () {
        // Props farther than 300 units from the camera are destroyed.
        if (Vector2.Distance(transform.position, CameraController.instance.transform.position) > 300) {
            Destroy(gameObject);
        }
    }

    protected virtual void Awake() {
        rb = GetComponent<Rigidbody2D>();
        anim = GetComponent<Animator>();
        sound = GetComponent<PhysicsObjectEvents>();

        if(rb != null) {
            centerOfMass = rb.worldCenterOfMass - (Vector2)transform.position;
        }

        if(transform.childCount > 0) {
            // GetComponentsInChildren also returns this object's own Rigidbody2D. A kinematic root
            // therefore receives the sub-component itself, and only the first kinematic body found
            // is used.
            var childRigidBodies = transform.GetComponentsInChildren<Rigidbody2D>();
            for(int i=0;i<childRigidBodies.Length;i++) {
                if(childRigidBodies[i].bodyType == RigidbodyType2D.Kinematic) {
                    kinematicObject = childRigidBodies[i].gameObject.AddComponent<PhysicsObjectKinematic>();
                    kinematicObject.parentObject = this;
                    break;
                }
            }
        }

        balloon = GetComponent<JellySpriteReferencePoint>();

        startPos = transform.position;
        startRot = transform.rotation;
    }

    protected virtual void Start() {

        //Randomize Rotation
        if(randomizeRotation != 0) {
            // If RandomFloat returns values in 0..1, the angle stays within ±randomizeRotation;
            // for example, 0.75 with 20 gives (1.5 − 1) × 20 = 10°.
            transform.localRotation = Quaternion.Euler(0, 0, ((GameManager.instance.RandomFloat() * 2) - 1) * randomizeRotation);
        }
    }

    void OnEnable() {
        if (isConveyor && randomizeConveyor) {
            // Subscribes only for randomized conveyors; OnDisable unsubscribes under the same
            // condition.
            EventManager.OnClientsConnected += RandomizeConveyor;
        }
    }

    void OnDisable() {
        if (isConveyor && randomizeConveyor) {
            EventManager.OnClientsConnected -= RandomizeConveyor;
        }
    }

    void RandomizeConveyor() {
        if (isConveyor && randomizeConveyor) {
            // Only the master flips the coin, so all clients share one outcome. Online, the RPC
            // targets everyone including the sender; offline, the flip is applied directly.
            if (NetworkManager.IsMaster()) {
                if (GameManager.instance.CoinFlip()) {
                    if (NetworkManager.Online()) {
                        photonView.RPC("FlipConveyorDirection", PhotonTargets.All);
                    } else {
                        FlipConveyorDirection();
                    }
                }
            }
        }
    }

    protected virtual void FixedUpdate() {
        if(rb) {
            if(GameManager.IsTargetMode() && TargetManager.instance) {
                if(!TargetManager.instance.startClock) {
                    rb.velocity = Vector2.zero;
                    rb.angularVelocity = 0;

                    transform.position = startPos;
                    transform.rotation = startRot;

                    return;
                }   
            }            

            if (angularVelocity != 0) {
                rb.angularVelocity = angularVelocity;
            } else if (rotationForce != 0) {
                rb.AddTorque(rotationForce);
            }

            // Stored for the next collision's bounce calculation.
            prevVelocity = rb.velocity;
        }        
    }

    [PunRPC]
    protected void FlipConveyorDirection() {
        // Reverses push force, spin and torque together, and the visual Rotate child if there is
        // one.
        conveyorForce = -conveyorForce;
        angularVelocity = -angularVelocity;
        rotationForce = -rotationForce;
        
        var rot = GetComponentInChildren<Rotate>();
        if(rot) {
            rot.rotation = -rot.rotation;
        }
    }

    protected void AddForce(Vector2 force, Vector2 pos, ForceMode2D forceMode = ForceMode2D.Force) {
        if (addForceAtPosition) {
            AddForceAtPosition(force, pos, forceMode);
        } else {
            // This branch has no null check, and every caller checks rb first.
            rb.AddForce(force, forceMode);
        }
    }

    protected void AddForceAtPosition(Vector2 force, Vector2 pos, ForceMode2D forceMode = ForceMode2D.Force) {
        if (rb) {
            // For example, with a blend of 0.5 the force acts halfway between the centre of mass
            // and pos, giving about half the torque of a contact-point hit.
            rb.AddForceAtPosition(force, Vector2.Lerp(rb.worldCenterOfMass, pos, addForceThisMuchNearPosition), forceMode);
        }
    }

    public virtual void ClingShotRecoil(Vector3 dir, float dot, Vector3 pos, int player, float multiplier) {

        if (rb) {
            if(clingShotVelocityResetMultiplier != 1) {
                rb.velocity = rb.velocity * clingShotVelocityResetMultiplier;
            }

            // Because the impulse is scaled by mass, the velocity change is independent of mass:
            // dir × dot × clingShotMultiplier × multiplier.
            AddForce(dir * dot * clingShotMultiplier * rb.mass * multiplier, pos, ForceMode2D.Impulse);
        }
        if(balloon) {
            balloon.JellySprite.AddForce(dir * dot * clingShotMultiplier * rb.mass, ForceMode2D.Impulse, clingShotVelocityResetMultiplier);
        }

        // The shooter becomes owner even when there is no rigidbody.
        SetOwnership(player, false, true);
    }

    protected virtual void OnCollisionEnter2D(Collision2D other) {
        if (other.gameObject.GetComponent<ShellScript>()) {
            if (sound) {
                sound.OnHitShell();
            }
        } else if (other.gameObject.layer == 18 || other.gameObject.layer == 19) {
            //Terrain or SolidTerrain

            if (sound) {
                sound.OnHitGround((other.relativeVelocity).magnitude);
            }

            // Only wrecking balls raise terrain particles, and only above 5 units/s.
            if (other.relativeVelocity.magnitude > 5) {
                if (gameObject.GetComponent<WreckingBallSounds>()) {
                    ParticleManager.instance.jumpTerrain(other.contacts[0].point, other.contacts[0].normal, other.gameObject.tag);
                }
            }

            if (conserveBounceMomentum) {
                // Reflects the pre-impact velocity about the contact normal. For example, (10,
                // −10) against normal (0, 1) becomes (10, 10), which becomes (5, 5) with 0.5
                // conserved.
                var refVel = Vector2.Reflect(prevVelocity, other.contacts[0].normal);
                rb.velocity = refVel * momentumConserved;
            }

        } else {
            // When both colliders run this handler, only the one with the greater x plays the
            // sound, so each wrecking ball pair yields one sound.
            if (other.relativeVelocity.magnitude > 2 && gameObject.GetComponent<WreckingBallSounds>() && other.gameObject.GetComponent<WreckingBallSounds>() && transform.position.x > other.transform.position.x) {
                if (sound) {
                    sound.OnHitWreckingBall();
                }
            } else if(gameObject.GetComponent<WreckingBallSounds>() && other.gameObject.GetComponent<BalloonSounds>() && other.gameObject.GetComponent<BalloonSounds>().jelly.balloonBumpGround <= 0) {
                if (sound) {
                    sound.OnHitBalloon();
                    other.gameObject.GetComponent<BalloonSounds>().jelly.balloonBumpGround = 0.5f;
                }
            } else if(gameObject.GetComponent<ScreenIslandSounds>() && other.gameObject.GetComponent<ScreenIslandSounds>()) {
                if (transform.position.x > other.transform.position.x) {
                    if (sound) {
                        sound.OnHitScreenIsland();
                    }
                }
            }
        }

        if (rb != null) {
            // Sparks appear on any impact faster than 6 units/s, whatever the branch above.
            if (other.relativeVelocity.magnitude > 6) {
                ParticleManager.instance.spawnBumpSpark(other.contacts[0].point, 20);
            }
        }
    }

    protected virtual void OnTriggerEnter2D(Collider2D other) {
        if (other.gameObject.CompareTag("Background")) {
            // Grass is flattened while overlapped and released again in OnTriggerExit2D.
            other.gameObject.GetComponent<FoliageWaver>().SmushGrass();
        }
    }

    protected virtual void OnTriggerExit2D(Collider2D other) {
        if (other.gameObject.CompareTag("Background")) {
            other.gameObject.GetComponent<FoliageWaver>().UnSmushGrass();
        }
    }

    void OnCollisionStay2D(Collision2D other) {
        if (other.gameObject.CompareTag(physicsObject)) {
            if (isConveyor) {
                // A −90° turn of the contact normal gives the surface tangent; for example, normal
                // (0, 1) becomes (1, 0). The push is scaled by the other body's multiplier and
                // mass.
                other.rigidbody.AddForceAtPosition(Quaternion.Euler(0, 0, -90) * other.contacts[0].normal * conveyorForce * other.gameObject.GetComponent<PhysicsObject>().conveyorForcePhysicsObjectsMultiplier * other.rigidbody.mass, other.contacts[0].point);
            }
        } else {
            Player playa = other.gameObject.GetComponent<Player>();

            // Dead players touching the surface are carried along the same tangent.
            if (playa != null && playa.dead) {
                if (other.rigidbody) {
                    playa.rb.AddForce(Quaternion.Euler(0, 0, -90) * other.contacts[0].normal * conveyorForce);
                }
            }
        }


        if (isConveyor) {
            if(rb!=null) {
                // A conveyor also pushes itself at the contact, along the opposite tangent (+90°),
                // scaled by twice its angularVelocity.
                rb.AddForceAtPosition(Quaternion.Euler(0, 0, 90) * other.contacts[0].normal * angularVelocity * 2, other.contacts[0].point);
            }
        }
    }

    public virtual void ExplosionForce(Vector2 point, Vector2 dir, int player) {
        if (rb) {
            // The impulse points opposite dir and is mass-scaled, so every object gains the same
            // speed.
            AddForce(-dir * explosionMultiplier * rb.mass, point, ForceMode2D.Impulse);
        }

        if (anim) {
            anim.SetTrigger(explosion);
        }

        SetOwnership(player, false, true);
        // Clearing MEGAOWNER after SetOwnership makes GetOwner fall back to the ownership fields.
        MEGAOWNER = -1;
    }

    public virtual void GenericForce(Vector2 point, Vector2 dir, int player) {
        ExplosionForce(point, dir, player);
    }

    public void BumpForce(Player player, Collision2D other) {
        if (rb) {
            // The impulse scales with the player's speed and with how head-on the contact is (dot
            // clamped to 0..1). For example, speed 10, dot 0.5, multiplier 5 and mass 2 give 50.
            // Ownership is not changed.
            AddForceAtPosition((other.contacts[0].normal * player.rb.velocity.magnitude) * Mathf.Clamp01(Vector3.Dot(other.contacts[0].normal, other.relativeVelocity.normalized)) * playerBumpMultiplier * rb.mass, other.contacts[0].point, ForceMode2D.Impulse);
        }
        // balloonBumped gates repeat balloon pushes, which are set to 0.2 after each one.
        if (balloon && balloon.JellySprite.balloonBumped <= 0) {
            balloon.JellySprite.AddForce(other.contacts[0].normal * player.rb.velocity.magnitude * playerBumpMultiplier * rb.mass * 0.15f, ForceMode2D.Impulse, 1);
            balloon.JellySprite.balloonBumped =0.2f;
        }
    }

    public void KickForce(Player player, Collision2D other) {
        if (!balloon) {
            if (rb) {
                // The kick is not mass-scaled, so heavier bodies move less; balloons are skipped
                // entirely.
                AddForceAtPosition((other.contacts[0].normal) * playerKickMultiplier * 10, other.contacts[0].point, ForceMode2D.Impulse);
            }
        }
    }

    public void LandForce(Player player) {
        if (rb) {
            // The factor is 1 when the player falls straight against its own up axis and 0 when
            // moving sideways or upward.
            AddForceAtPosition((player.prevVelocity) * playerLandMultiplier * rb.mass * Mathf.Clamp01(Vector3.Dot(-player.prevVelocity.normalized, player.transform.up)), player.transform.position, ForceMode2D.Impulse);
        }
        if (balloon && balloon.JellySprite.balloonLanded <= 0) {
            balloon.JellySprite.AddForce((player.prevVelocity) * playerLandMultiplier * rb.mass * 0.15f * Mathf.Clamp01(Vector3.Dot(-player.prevVelocity.normalized, player.transform.up)), ForceMode2D.Impulse, 1);
            balloon.JellySprite.balloonLanded = 0.2f;
        }

        SetOwnership(player.data.playerNum, false, true);
    }

    /// <summary>
    /// MEGAOWNER, when above −1, overrides everything. Otherwise, if the dead player is the current
    /// owner, the previous owner is credited.
    /// </summary>
    public int GetOwner(int deadPlayer) {
        if(MEGAOWNER > -1) {
            return MEGAOWNER;
        }
        if(ownedByPlayer == deadPlayer) {
            return oldOwner;
        } else {
            return ownedByPlayer;
        }
    }

    /// <summary>
    /// Adds a multiple of gravity while a player clings; ownership is taken only if the object is
    /// unowned.
    /// </summary>
    public virtual void AddLatentGravity(Vector3 pos, int player) {
        if (rb != null) {
            if(balloon) {
                balloon.JellySprite.AddForce(Physics2D.gravity * playerGravStickyMultiplier * rb.mass, ForceMode2D.Force, 1);
            } else {
                AddForce(Physics2D.gravity * playerGravStickyMultiplier * rb.mass, pos, ForceMode2D.Force);
            }
            if (ownedByPlayer == -1) {
                SetOwnership(player, false, true);
            }
        }
    }

    public void Conveyor(Player player, Vector3 normal) {
        if (isConveyor) {
            // Players are pushed along the +90° tangent only while airborne or sticky.
            if (!player.ground.grounded || player.IsSticky()) {
                player.rb.AddForce(Quaternion.Euler(0, 0, 90) * normal * conveyorForce);
            }
        }
    }

    private void OnDrawGizmos() {
        if (rb != null) {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(rb.worldCenterOfMass, 0.3f);
        }
    }

    /// <summary>
    /// Empty hook for subclasses.
    /// </summary>
    public virtual void RemovePlayer() {
    }
}
