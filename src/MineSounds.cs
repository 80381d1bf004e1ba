/*
 * Plays landmine impact sounds from physics events. A hard enough ground hit starts a one-off FMOD
 * instance whose volume follows the body's speed, and shell or tank hits both play the same tank
 * event.
 */
using UnityEngine;

public class MineSounds : PhysicsObjectEvents {
    private Rigidbody2D rb;

    private void Awake() {
        rb = gameObject.GetComponent<Rigidbody2D>();
    }

    public override void OnHitGround(float magnitude) {
        // The threshold is 0.1*20 = 2, so softer landings make no sound.
        if (magnitude >= 0.1f*20) {
            var instance = FMODUnity.RuntimeManager.CreateInstance("event:/Landmine_Ground");
            FMOD.Studio.ParameterInstance param;
            instance.getParameter("masterVol", out param);
            // Volume is the current speed divided by 20, so a body moving at 10 plays at 0.5. The
            // instance is started and then released, so FMOD frees it after playback.
            param.setValue(rb.velocity.magnitude / 20);
            instance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
            instance.start();
            instance.release();
        }
    }

    public override void OnHitShell() {
		FMODUnity.RuntimeManager.PlayOneShot("event:/Landmine_Tank", MusicManager.instance.normalizeSoundPosition(transform.position));
    }

    public override void OnHitTank() {
		FMODUnity.RuntimeManager.PlayOneShot("event:/Landmine_Tank", MusicManager.instance.normalizeSoundPosition(transform.position));
    }
}
