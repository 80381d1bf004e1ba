/*
 * Decides whether this player killed another player by landing on it, which counts as a squanch.
 * Update keeps the detector active only on the networked owner's copy. The check compares each
 * player's motion along its own down axis, then tests angles, relative position, relative speed,
 * grounding and CanKill. Only when Die reports success does it count the squanch and return true.
 */
using UnityEngine;
public class SquanchDetector : MonoBehaviour
{
    public static string playerDetectTag = "Player";
    public Player player;
    public float minVelocityDot,minVelocitySquancheeDot;
    public float maxAngleDiff;
    public float minVelocity;
    public float positionDot;
    void Update()
    {
        if(player.photonView) gameObject.SetActive(player.photonView.isMine);
    }
    public bool OnCollisionEnterCheckForSquanch(Collision2D coll)
    {
        // Draws the contact's relative velocity in red for 5 seconds.
        Debug.DrawLine(coll.contacts[0].point,coll.contacts[0].point+coll.relativeVelocity*10,Color.red,5);
        if(coll.gameObject.tag.Equals(playerDetectTag))
        {
            Player hitPlayer = coll.gameObject.GetComponentInParent<Player>();
            Vector2 velVector = player.VelocityQuickMaffs(), hitVelVector = hitPlayer.lastVelocity;
            float velMag = velVector.magnitude, hitMag = hitPlayer.lastVelocity.magnitude;
            Vector2 velNormal = velVector.normalized, hitNormal = hitPlayer.lastVelocity.normalized;
            // A zero velocity right after an added force counts as speed 100 along the force's
            // direction.
            if (velVector == Vector2.zero && player.lastForceAdd != Vector2.zero)
            {
                velMag = 100f;
                velNormal = player.lastForceAdd.normalized;
            }
            if (hitVelVector == Vector2.zero && hitPlayer.lastForceAdd != Vector2.zero)
            {
                hitMag = 100f;
                hitNormal = hitPlayer.lastForceAdd.normalized;
            }
            // Compares downward speed along each player's own axis. Example: this player falling
            // at 8 scores 8 × 1 = 8, and a victim moving sideways scores 0, so the check
            // continues. Clamp01 sets upward motion to 0.
            if (velMag * Mathf.Clamp01(-Vector3.Dot(velNormal, player.transform.up)) > hitMag * Mathf.Clamp01(-Vector3.Dot(hitNormal, hitPlayer.transform.up)))
            {
                if (Vector3.Dot(velNormal, -player.transform.up) > minVelocityDot)
                {
                    // Passes if the motion points down the victim's axis, or the victim touches
                    // terrain without being grounded. The following position check is nested
                    // inside this if.
                    if(Vector3.Dot(velNormal, -coll.gameObject.transform.up) > minVelocitySquancheeDot || (hitPlayer.touchingTerrain && !hitPlayer.ground.grounded))
                    if (Vector3.Dot(player.transform.up, (player.transform.position - coll.gameObject.transform.position).normalized) > 0)
                    {
                        Vector2 relative = coll.relativeVelocity;
                        // Relative speed above minVelocity is required, and the attacker must be
                        // airborne.
                        if (relative.magnitude > minVelocity && !player.ground.grounded && player.data.CanKill(hitPlayer.data))
                        {

                            if (hitPlayer.Die(Player.ReasonForDeath.Squanch, player.data.playerNum, false, true, Mathf.Atan2(coll.contacts[0].normal.y, coll.contacts[0].normal.x)))
                            {
                                player.data.stats[PlayerData.Stat.squanches]++;
                                return true;
                            }
                        }

                    }
                }



            }
        }
        return false;
    }
}
