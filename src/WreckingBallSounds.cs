/*
 * Plays wrecking-ball sounds when PhysicsObjectEvents reports hits: ground impacts of magnitude
 * 1.5 or more, shell hits, balloon pops and hits with another wrecking ball. Volume follows the
 * rigidbody's speed divided by 13. Tank hits make no sound.
 */
using UnityEngine;

public class WreckingBallSounds : PhysicsObjectEvents
{

    Rigidbody2D rb;

    private void Awake()
    {
        rb = this.gameObject.GetComponent<Rigidbody2D>();
    }

    public override void OnHitGround(float magnitude)
    {
        // The threshold uses the impact magnitude passed in, while the volume uses the rigidbody's
        // current speed.
        if (magnitude >= 1.5f)
        {
            FMOD.Studio.EventInstance WBEvent = FMODUnity.RuntimeManager.CreateInstance("event:/WreckingBall_Ground");
            FMOD.Studio.ParameterInstance param;
            WBEvent.getParameter("masterVol", out param);
            // Example: a speed of 6.5 gives a volume of 0.5.
            param.setValue((rb.velocity.magnitude / 13));
            WBEvent.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
            WBEvent.start();
            WBEvent.release();
        }
    }

    public override void OnHitShell()
    {
        FMODUnity.RuntimeManager.PlayOneShot("event:/WreckingBall_Bullet", MusicManager.instance.normalizeSoundPosition(transform.position));
    }

    public override void OnHitTank()
    {
    }

    public override void OnHitBalloon()
    {
        FMOD.Studio.EventInstance BalloonPop = FMODUnity.RuntimeManager.CreateInstance("event:/Balloon_WreckingBall");
        FMOD.Studio.ParameterInstance param;
        BalloonPop.getParameter("modPitch", out param);
        // The pitch value is inversely proportional to speed: 5 gives 3 and 15 gives 1.
        param.setValue((15 / (rb.velocity.magnitude)));
        BalloonPop.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
        BalloonPop.start();
        BalloonPop.release();
    }

    public override void OnHitWreckingBall()
    {
        FMOD.Studio.EventInstance WBEvent = FMODUnity.RuntimeManager.CreateInstance("event:/WreckingBall_WreckingBall");
        FMOD.Studio.ParameterInstance param;
        WBEvent.getParameter("masterVol", out param);
        // Uses the same speed / 13 volume as ground hits, but with no speed threshold.
        param.setValue((rb.velocity.magnitude / 13));
        WBEvent.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
        WBEvent.start();
        WBEvent.release();
    }
}
