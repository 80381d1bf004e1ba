/*
 * Lets an explosion break the parent object. A boop-radius blast or any other type broadcasts
 * Break with the player index, and each is gated by its own flag.
 */
using UnityEngine;
using UnityEngine.Events;

public class ExplosionTrigger : MonoBehaviour, IExplodable{
	
    public bool activateOnKillRadius;
    public bool activateOnBoopRadius;

    public UnityEvent events;

    public void Trigger(ExplosionScript.ExplosionType type, int player){
        if (type == ExplosionScript.ExplosionType.BoopRadius) {
            if (activateOnBoopRadius) {
                transform.parent.BroadcastMessage("Break", player);
            }
        } else {
            if (activateOnKillRadius) {
                // A blast of any other type also turns this collider off first.
                GetComponent<Collider2D>().enabled = false;
            transform.parent.BroadcastMessage("Break", player);
            }
        }
    }
}
