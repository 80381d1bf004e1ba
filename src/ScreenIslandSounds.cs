/*
 * Plays sounds for a screen-island physics object when PhysicsObjectEvents reports hits: a bump
 * when it lands on ground or hits another screen island, and a flicker when a shell hits it. A
 * bump needs speed of at least 1 and ScreenPhysicsObject.screenBumpGround at or below zero. Tank
 * and balloon hits are silent.
 */
using UnityEngine;

public class ScreenIslandSounds : PhysicsObjectEvents
{

    Rigidbody2D rb;
    ScreenPhysicsObject spo;

    void Awake()
    {
        rb = this.gameObject.GetComponent<Rigidbody2D>();
    }
    void Start()
    {
        spo = this.gameObject.GetComponent<ScreenPhysicsObject>();
    }

    public override void OnHitGround(float magnitude)
    {
        Debug.Log("Hit screen ground, vel= " + magnitude);
        // Uses the impact magnitude passed in for the threshold but the rigidbody's current speed
        // for the volume.
        if (magnitude >= 1 && spo.screenBumpGround <= 0)
        {
            FMOD.Studio.EventInstance screenBump = FMODUnity.RuntimeManager.CreateInstance("event:/Tv_Bump");
            FMOD.Studio.ParameterInstance param;
            screenBump.getParameter("masterVol", out param);
            // Volume is speed / 8, so a speed of 4 gives 0.5.
            param.setValue((rb.velocity.magnitude / 8));
            screenBump.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
            screenBump.start();
            // Releasing right after start lets the event finish playing and then free itself.
            screenBump.release();
        }
    }

    public override void OnHitShell()
    {
        FMODUnity.RuntimeManager.PlayOneShot("event:/Tv_Flicker", MusicManager.instance.normalizeSoundPosition(transform.position));
    }

    public override void OnHitTank()
    {
    }

    public override void OnHitBalloon()
    {
    }

    public override void OnHitScreenIsland()
    {
        Debug.Log("Hit screen island, vel= " + rb.velocity.magnitude);
        Vector2 velocity;
        // Unlike OnHitGround, both the threshold and the volume use the rigidbody's speed.
        if ((velocity = rb.velocity).magnitude >= 1 && spo.screenBumpGround <= 0)
        {
            FMOD.Studio.EventInstance screenBump = FMODUnity.RuntimeManager.CreateInstance("event:/Tv_Bump");
            FMOD.Studio.ParameterInstance param;
            screenBump.getParameter("masterVol", out param);
            param.setValue((rb.velocity.magnitude / 8));
            screenBump.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
            screenBump.start();
            screenBump.release();
        }
    }
}
