/*
 * A gate that, once triggered, slides up raiseHeight at speed units per second and stops at the
 * top.
 */
using UnityEngine;

public class TargetGate : Triggered
{
    public float raiseHeight;
    public float speed;
    Vector3 target;
    bool active;
    void Start()
    {
        // Fixed from the position at Start, so the gate's rise is measured from where it began.
        target = transform.position + (Vector3.up * raiseHeight);
    }

    void Update()
    {
        if (active)
        {
            transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);
        }
    }
    public override void Trigger()
    {
        active = true;
        FMODUnity.RuntimeManager.PlayOneShot("event:/Gate_Raise", MusicManager.instance.normalizeSoundPosition(transform.position));
    }
}
