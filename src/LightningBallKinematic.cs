/*
 * A solid collider that works alongside a LightningBall. Any player the ball would accept as a
 * target dies instantly on touching it, on first contact and on every later contact frame,
 * credited to the ball's owner, with a sound and an achievement check each time.
 */
using UnityEngine;
using FMODUnity;

public class LightningBallKinematic : MonoBehaviour
{
    public LightningBall lightningBall;

    private void OnCollisionEnter2D(Collision2D other)
    {
        // Reads the Player from the collider's attached rigidbody, not from the touched collider.
        Player player = other.rigidbody.GetComponent<Player>();
        if (lightningBall.CanAddToTargetPlayers(player) && lightningBall.owner > -1)
        {
            RuntimeManager.PlayOneShot(("event:/TeslaBall_Tank"), MusicManager.instance.normalizeSoundPosition(transform.position));
            player.Die(Player.ReasonForDeath.Lightning, lightningBall.owner, false, false, 0f, false, 0);

            lightningBall.CheckAchievement();
        }
    }
    private void OnCollisionStay2D(Collision2D other)
    {
        Player player = other.rigidbody.GetComponent<Player>();
        if (lightningBall.CanAddToTargetPlayers(player) && lightningBall.owner > -1)
        {
            RuntimeManager.PlayOneShot(("event:/TeslaBall_Tank"), MusicManager.instance.normalizeSoundPosition(transform.position));
            player.Die(Player.ReasonForDeath.Lightning, lightningBall.owner, false, false, 0f, false, 0);

            lightningBall.CheckAchievement();
        }
    }
}
