/*
 * Plays crate impact sounds. Ground hits of magnitude 2 or more start a one-off Crate_Ground
 * event, shell hits play Crate_Bullet, and tank hits are silent.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class CrateSounds : PhysicsObjectEvents
{
    Rigidbody2D rb;
    void Awake()
    {
        rb = gameObject.GetComponent<Rigidbody2D>();
    }
    public override void OnHitGround(float magnitude)
    {

        if(magnitude >= 2)
        {
            EventInstance crateInstance = RuntimeManager.CreateInstance("event:/Crate_Ground");
            ParameterInstance param;
            crateInstance.getParameter("masterVol", out param);
            // Volume scales with speed, so 12.5 units/s gives 0.5.
            param.setValue(rb.velocity.magnitude / 25);
            crateInstance.set3DAttributes(RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
            crateInstance.start();
            // Releasing right after start lets FMOD free the instance once it finishes playing.
            crateInstance.release();
        }
        

    }
    public override void OnHitShell()
    {
        Debug.Log("CRATE HIT SHELL");
        RuntimeManager.PlayOneShot("event:/Crate_Bullet", MusicManager.instance.normalizeSoundPosition(transform.position));

    }

    public override void OnHitTank()
    {

    }
}
