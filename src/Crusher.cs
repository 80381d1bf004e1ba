/*
 * Kills any player entering the trigger, crediting whoever last booped them.
 */
using UnityEngine;

public class Crusher : MonoBehaviour {

    private void OnTriggerEnter2D(Collider2D coll)
    {

        Player p = coll.GetComponent<Player>();
        if (p)
        {
            p.Die(3, p.lastBoopedByPlayer);
        }
    }
}
