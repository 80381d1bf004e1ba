/*
 * A physics-driven landmine that arms when hit by anything except a boop-radius explosion, then
 * counts up while its animation speeds up, and explodes once the count reaches its detonation
 * time. When online, arming goes through an RPC so every client arms the mine with the same player
 * index, which is later handed to the spawned explosion. Every enabled mine sits in the static
 * list. Explode and Disable hide the mine rather than destroying it. ReplayEnable shows its
 * sprites again, and Reset rewinds the animation and the timer.
 */
using System.Collections.Generic;
using UnityEngine;

public class MinePhysicsObject : PhysicsObject, IExplodable {

    /// <summary>
    /// Static registry filled by OnEnable and emptied by OnDisable, so it holds only currently
    /// enabled mines across all instances.
    /// </summary>
    public static List<MinePhysicsObject> mines = new List<MinePhysicsObject>();

    [HideInInspector]
    public bool active;
    private float activeTime;
    public GameObject explosion;
    public bool startActive;
    public float timeToDetonate = 2f;
    /// <summary>
    /// Player index of whoever triggered the mine, and -1 when startActive arms it. Explode passes
    /// it to GetPlayer and sets the explosion's owner only when that returns a player.
    /// </summary>
    int daddy = -1;
    [HideInInspector]
    public bool visible = true;

    private void OnEnable() {
        mines.Add(this);
    }

    private void OnDisable() {
        mines.Remove(this);
    }

    private void Start() {
        // Adds a random offset of RandomFloat()/3 to the inspector value. When online and
        // instantiation data is present, the next step overwrites the result with the first
        // instantiation value.
        timeToDetonate += GameManager.instance.RandomFloat() / 3f;
        if (startActive) {
            TriggerPrivate(-1);
        }
        if (NetworkManager.Online() && photonView && photonView.instantiationData != null && photonView.instantiationData.Length > 0) {
            timeToDetonate = (float)photonView.instantiationData[0];
        }
    }

    void Update() {
        if (active) {
            anim.SetTrigger("activate");
            // The animation speeds up by 2 per second while armed. For example, after Reset sets
            // it to 1, 1.5 seconds of arming brings it to 4.
            anim.speed += Time.deltaTime * 2;
            activeTime += Time.deltaTime;
            // Explode calls Disable, which clears active, so this fires once per arming.
            if (activeTime >= timeToDetonate) {
                Explode();
            }
        }
    }

    public void Explode() {
        if (visible) {
            FMODUnity.RuntimeManager.PlayOneShot("event:/Landmine_Explode", MusicManager.instance.normalizeSoundPosition(transform.position));
            ShakeManager.instance.Shake(2f);
            GameObject _explosion = GameObject.Instantiate<GameObject>(explosion, transform.position, Quaternion.identity);
            PlayerData data = GameManager.instance.GetPlayer(daddy);
            if (data) {
                _explosion.GetComponent<ExplosionScript>().daddy = data;
            }
            Disable();
        }
    }

    public void Trigger(ExplosionScript.ExplosionType type, int player) {
        // Re-triggering an armed mine does nothing, so the first trigger's player index stays as
        // the owner.
        if (!active && visible && type != ExplosionScript.ExplosionType.BoopRadius) {
            if (NetworkManager.Online()) {
                photonView.RPC("TriggerPrivate", PhotonTargets.All, player);
            } else {
                TriggerPrivate(player);
            }
        }
    }

    [PunRPC]
    private void TriggerPrivate(int player) {
        if (visible) {
            anim.SetTrigger("activate");
            FMODUnity.RuntimeManager.PlayOneShot("event:/Landmine_Activate", MusicManager.instance.normalizeSoundPosition(transform.position));
            active = true;
            daddy = player;
        }
    }

    /// <summary>
    /// Applies the explosion push first, then triggers as a DirectHit, which always gets past the
    /// BoopRadius check.
    /// </summary>
    public override void GenericForce(Vector2 point, Vector2 dir, int player) {
        Debug.Log("MINE TRIGGERED.");
        ExplosionForce(point, dir, player);
        Trigger(ExplosionScript.ExplosionType.DirectHit, player);
    }

    /// <summary>
    /// A grounded player bumping the mine kicks it through KickForce, on top of the base collision
    /// handling.
    /// </summary>
    protected override void OnCollisionEnter2D(Collision2D other) {
        base.OnCollisionEnter2D(other);

        Player player = other.gameObject.GetComponent<Player>();
        if (player && player.ground.grounded) {
            KickForce(player, other);
        }
    }

    /// <summary>
    /// Also an RPC target. It turns off every child sprite and collider and makes the body
    /// kinematic, so the object stays alive but inert.
    /// </summary>
    [PunRPC]
    public void Disable() {
        anim.SetTrigger("deactivate");
        visible = false;
        active = false;
        foreach (SpriteRenderer spriteRenderer in GetComponentsInChildren<SpriteRenderer>()) {
            spriteRenderer.enabled = false;
        }
        foreach (Collider2D col in GetComponentsInChildren<Collider2D>()) {
            col.enabled = false;
        }
        rb.isKinematic = true;
    }

    /// <summary>
    /// Restores only visibility and sprites. Colliders, the kinematic body and the active flag stay
    /// as Disable left them.
    /// </summary>
    public void ReplayEnable() {
        visible = true;
        foreach (SpriteRenderer spriteRenderer in GetComponentsInChildren<SpriteRenderer>()) {
            spriteRenderer.enabled = true;
        }
    }

    /// <summary>
    /// Rewinds animation speed and timer only; it neither re-arms the mine nor makes it visible.
    /// </summary>
    public void Reset() {
        anim.SetTrigger("deactivate");
        anim.speed = 1;
        activeTime = 0;
    }
}
