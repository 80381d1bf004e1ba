/*
 * Presses Background-tagged foliage when this player's trigger enters it, unless the player has no
 * data or has the Invisible mod, and always releases it on exit.
 */
using UnityEngine;

public class GrassSmusher : MonoBehaviour
{
    public Player player;

    private void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.gameObject.CompareTag("Background"))
        {
            if (player.data != null && !player.data.ModActive(ModManager.Mod.Invisible))
            {
                coll.gameObject.GetComponent<FoliageWaver>().SmushGrass();
            }
        }
    }

    private void OnTriggerExit2D(Collider2D coll)
    {
        if (coll.gameObject.CompareTag("Background"))
        {
            coll.gameObject.GetComponent<FoliageWaver>().UnSmushGrass();
        }
    }
}
