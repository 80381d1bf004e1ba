/*
 * Breaks when a shell hits it, which also makes the shell explode, or when it touches an explosion
 * kill zone. Breaking spawns particles, plays a sound and destroys the object.
 */
using UnityEngine;
using TANKS;

public class Target : MonoBehaviour
{

    private void OnCollisionEnter2D(Collision2D coll)
    {
        ShellScript shell = coll.gameObject.GetComponent<ShellScript>();
        if (shell != null)
        {
            shell.Explode();
            Break();
        }
        else if (coll.gameObject.GetComponent<ExplosionKillZone>() != null)
        {
            Break();
        }
    }

    public virtual void Break()
    {
        ParticleManager.instance.spawnTargetBreak(transform.position);
        FMODUnity.RuntimeManager.PlayOneShot("event:/Target_Hit_Confirm", MusicManager.instance.normalizeSoundPosition(transform.position));
        // TargetSystem notices the destroyed object as a null entry in its list.
        Destroy(this.gameObject);
    }
}
