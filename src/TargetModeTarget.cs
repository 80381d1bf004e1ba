/*
 * Registers a breakable target with TargetManager, holds its animation until the manager's clock
 * starts, and on first break notifies the manager, spawns particles, plays a tone and destroys
 * itself.
 */
using System.Collections;
using UnityEngine;

public class TargetModeTarget : Target
{
    private bool broken;

    public UnityEngine.Animation anim;

    public static bool directHitOnly;

    private void Start()
    {
        TargetManager.instance.Add();
        this.anim = base.GetComponent<UnityEngine.Animation>();
        if (this.anim)
        {
            // Stopping here keeps the target still until WaitForStartClock sees startClock.
            this.anim.playAutomatically = false;
            this.anim.Stop();
            base.StartCoroutine(this.WaitForStartClock());
        }
    }

    private IEnumerator WaitForStartClock()
    {
        while (!TargetManager.instance.startClock)
        {
            yield return null;
        }
        this.anim.Play();
    }

    public override void Break()
    {
        // Destroy is not immediate, so this flag keeps repeated hits from counting the break
        // twice.
        if (!this.broken)
        {
            this.broken = true;
            TargetManager.instance.Break();
            ParticleManager.instance.spawnTargetBreak(base.transform.position);
            MusicManager.instance.playTargetTone();
            Object.Destroy(this.gameObject);
        }
    }
}
