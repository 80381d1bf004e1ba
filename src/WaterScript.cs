/*
 * Handles a water trigger volume. When a body enters or leaves at a speed of 3 or more, it plays a
 * splash with magMod set to speed / 45 and spawns splash particles, flagged true on entry and
 * false on exit. A fast-entering player is also slowed, mostly in the vertical part of their
 * motion. Item crates splash on entry only, and each player-tagged object inside adds to its
 * waterTime stat.
 */
using UnityEngine;

public class WaterScript : MonoBehaviour
{

    FMOD.Studio.EventInstance tankSplashInstance;
    FMOD.Studio.ParameterInstance tankSplashParam;
    private void OnTriggerEnter2D(Collider2D coll)
    {
        float speed = 0;
        Player p = coll.GetComponent<Player>();
        Vector2 vel;
        if (p)
        {
            vel = p.rb.velocity;
            speed = vel.magnitude;
        }

        // When p is null, speed stays 0 and the check short-circuits before p is read. A fast
        // player already emitting slide water falls into the else branch, where speed keeps the
        // player's value, so they still splash but are not slowed.
        if (speed >= 3 && !p.isSlideWaterEmitting)
        {
            tankSplashInstance = FMODUnity.RuntimeManager.CreateInstance("event:/Collision_Water");
            tankSplashInstance.getParameter("magMod", out tankSplashParam);
            // Example: a speed of 9 gives magMod 0.2.
            tankSplashParam.setValue(speed / 45);
            tankSplashInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(coll.gameObject.transform.position)));
            tankSplashInstance.start();
            tankSplashInstance.release();
            ParticleManager.instance.spawnTankSplash(coll.gameObject.transform.position, speed, true);
            // The blend weight is |dot(direction, up)|: a straight vertical entry gets the full
            // waterVelocityDampen, a flat skim is left unchanged, and 45° gets about 0.71 of the
            // effect.
            p.rb.velocity = Vector2.Lerp(p.rb.velocity, p.settings.waterVelocityDampen * p.rb.velocity, Mathf.Abs(Vector2.Dot((vel = p.rb.velocity).normalized, Vector2.up)));
        }
        else
        {
            ItemCrate item = coll.GetComponent<ItemCrate>();
            if (item)
            {
                speed = item.rb.velocity.magnitude;
            }
            if (speed >= 3)
            {
                tankSplashInstance = FMODUnity.RuntimeManager.CreateInstance("event:/Collision_Water");
                tankSplashInstance.getParameter("magMod", out tankSplashParam);
                tankSplashParam.setValue(speed / 45);
                tankSplashInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(coll.gameObject.transform.position)));
                tankSplashInstance.start();
                tankSplashInstance.release();
                ParticleManager.instance.spawnTankSplash(coll.gameObject.transform.position, speed, true);
            }
        }

    }
    private void OnTriggerExit2D(Collider2D coll)
    {
        float speed = 0;
        Player pl;
        if ((pl = coll.GetComponent<Player>()) != null)
        {
            speed = pl.rb.velocity.magnitude;
        }

        // A speed of 3 or more can only come from a Player, so the second GetComponent finds one.
        if (speed >= 3 && !coll.GetComponent<Player>().isSlideWaterEmitting)
        {
            tankSplashInstance = FMODUnity.RuntimeManager.CreateInstance("event:/Collision_Water");
            tankSplashInstance.getParameter("magMod", out tankSplashParam);
            tankSplashParam.setValue(speed / 45);
            tankSplashInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(coll.gameObject.transform.position)));
            tankSplashInstance.start();
            tankSplashInstance.release();
            ParticleManager.instance.spawnTankSplash(coll.gameObject.transform.position, speed, false);
        }
    }

    private void OnTriggerStay2D(Collider2D coll)
    {
        if (coll.gameObject.tag == "Player")
        {
            // Relies on every Player-tagged object having a Player with data.
            coll.gameObject.GetComponent<Player>().data.stats[PlayerData.Stat.waterTime] += Time.deltaTime;
        }
    }
}
