/*
 * Explosion reaction: on the first hit it plays a bird sound and emits 8 particles from every
 * system. On later hits each system emits with chance 1/shot (1/1, then 1/2, 1/3 and so on), using
 * a random count from -2 to 2.
 */
using UnityEngine;

public class Bird : ExplosionInfluencedBehaviour
{
    public static Bird instance;

    public ParticleSystem[] bird;

    private int shot = 0;

    public override void Explode()
    {
        Birb();
    }

    public void Birb()
    {
        if(shot == 0)
        {
            FMODUnity.RuntimeManager.PlayOneShot("event:/Birds");
            for(int i = 0; i < bird.Length; i++)
            {
                bird[i].Emit(8);
            }

        }
        else
        {
            for(int i = 0; i < bird.Length; i++)
            {
                if(Random.value < 1f/shot)
                {
                    bird[i].Emit(Random.Range(-2, 3));
                }
            }
        }

        shot++;
        
    }
}
