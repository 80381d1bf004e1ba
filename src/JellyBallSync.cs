/*
 * Keeps a jelly ball's soft-body physics consistent across the network. Each frame while online,
 * only the peer that owns the photonView simulates the ball's central point; other peers hold it
 * kinematic and motionless. SetOwnership passes a new owner to every reference point's
 * PhysicsObject, and may claim the Photon view for the local player. Claims are spaced by a 0.3 s
 * cooldown measured from lastSwappedOwner, which OnOwnershipTransfered stamps. No claim is made
 * while a remote player is standing on the ball. Awake removes this component when no JellySprite
 * is present.
 */
using UnityEngine;


public class JellyBallSync : PhysicsObjectSync {

    JellySprite jelly;

    /// <summary>
    /// Time.time of the latest ownership transfer of this view; SetOwnership compares against it.
    /// </summary>
    float lastSwappedOwner = 0;

    protected override void Awake() {
        base.Awake();

        jelly = GetComponent<JellySprite>();

        // Every other method reads jelly, so without a JellySprite this sync component removes
        // itself.
        if (!jelly) {
            Destroy(this);
        }
    }

    protected override void Update() {
        base.Update();

        if (NetworkManager.Online()) {
            var centralPoint = jelly.CentralPoint.GameObject.GetComponent<PhysicsObject>();

            // A kinematic Rigidbody2D ignores forces, but it still moves by its velocity. Zeroing
            // both velocities below keeps the non-owned central point from drifting.
            centralPoint.enabled = photonView.isMine;
            centralPoint.rb.isKinematic = !photonView.isMine;

            if (!photonView.isMine) {
                centralPoint.rb.velocity = Vector2.zero;
                centralPoint.rb.angularVelocity = 0;
            }
        }
    }

    private void OnDrawGizmos() {

        Gizmos.color = Color.red;
        Gizmos.DrawSphere(transform.position, 1.0f);
    }

    //Grants ownership over this Photon view
    public void SetOwnership(int num) {
        var central = jelly.CentralPoint.GameObject.GetComponent<PhysicsObject>();

        // Every reference point takes the new owner, and the Photon view claim is checked once per
        // point inside the same loop.
        foreach (var refPoint in jelly.ReferencePoints) {
            var obj = refPoint.GameObject.GetComponent<PhysicsObject>();

            if (obj) {
                obj.SetOwnership(num, false, false);

                // Claims need a view, an online session and more than 0.3 s since the last
                // recorded transfer. For example, with the last transfer at 10.0 s, a call at 10.2
                // s is skipped and one at 10.31 s passes.
                if (photonView && NetworkManager.Online() && Time.time - lastSwappedOwner > 0.3f) {
                    var player = GameManager.instance.GetPlayer(num);

                    // Only the machine controlling the new owner claims the view, and not while a
                    // remote player stands on the ball.
                    if (player && player.photonView.isMine && !NonLocalPlayerStanding()) {
                        photonView.TransferOwnership(PhotonNetwork.player);
                    }
                }    
            }
        }

    }

    //Tells us if a non-local player is standing on this object
    protected bool NonLocalPlayerStanding() {

        // Tests each non-trigger collider under each reference point against the ground collider
        // of every living, non-local player. It returns true at the first contact, and false when
        // nothing touches or there are no reference points.
        foreach (var refPoint in jelly.ReferencePoints) {
            foreach (var col in refPoint.GameObject.GetComponentsInChildren<Collider2D>()) {
                if (!col.isTrigger) {
                    foreach (var player in GameManager.instance.GetLivingPlayers()) {

                        if (player.player && !player.player.photonView.isMine) {
                            var playerGround = player.player.ground.GetComponent<Collider2D>();

                            if (playerGround.IsTouching(col)) {
                                return true;
                            }
                        }
                    }
                }
            }
        }

        return false;
    }

    public override void OnOwnershipTransfered(object[] viewAndPlayers) {
        // Only transfers of this view are recorded; element 0 of the event arguments is the view.
        if (photonView && (PhotonView)viewAndPlayers[0] == photonView) {
            lastSwappedOwner = Time.time;
        }
    }
}
