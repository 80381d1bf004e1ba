/*
 * Plays FMOD sounds for a conveyor ball: a ground clunk with volume scaled by speed, and a fixed
 * sound when a shell hits it. Tank and balloon hits play nothing.
 */
using UnityEngine;

public class ConveyorBallSounds : PhysicsObjectEvents
{
    Rigidbody2D rb;

    private void Awake()
    {
        rb = gameObject.GetComponent<Rigidbody2D>();
    }

    public override void OnHitGround(float magnitude)
    {
        // Impacts weaker than 1.5 make no sound.
        if(magnitude >= 1.5f)
        {
            var clunk = FMODUnity.RuntimeManager.CreateInstance("event:/ConveyorBall_Ground");
            FMOD.Studio.ParameterInstance v;

            clunk.getParameter("masterVol", out v);

            // A speed of 5 gives masterVol 0.5.
            v.setValue(rb.velocity.magnitude / 10);
            
            clunk.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
            clunk.start();
            // Releasing right after start lets FMOD free the instance once the sound finishes.
            clunk.release();
        }
    }

    public override void OnHitShell()
    {
        FMODUnity.RuntimeManager.PlayOneShot("event:/ConveyorBall_Bullet", MusicManager.instance.normalizeSoundPosition(transform.position));
    }

    public override void OnHitTank()
    {
    }

    public override void OnHitBalloon()
    {
    }
}
