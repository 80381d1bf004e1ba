/*
 * Produces ambient lightning. At random intervals it emits a few particles and fades a white
 * screen overlay up and back down. A delayed thunder sound plays only when turnSoundOff is false,
 * and it is true by default.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

public class LightningController : MonoBehaviour
{
    public ParticleSystem lightning;
    public SpriteRenderer screenLight;

    private bool turnSoundOff = true;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(Lightning());
    }

    IEnumerator Lightning()
    {
        while (true)
        {
            // Integer Random.Range excludes its maximum, so the wait is 8 to 19 whole seconds and
            // the emit count is 2 to 4.
            yield return new WaitForSeconds(Random.Range(8, 20));
            lightning.Emit(Random.Range(2, 5));

            if (!turnSoundOff)
            {
                StartCoroutine(Thunder());
            }

            StartCoroutine(ScreenLightBurst());
        }
    }

    IEnumerator ScreenLightBurst()
    {
        float t = 0;
        Color c1 = new Color(1, 1, 1, 0);
        Color c2 = new Color(1, 1, 1, 0.2f);

        // Alpha follows sin(t) from 0 up to 0.2 and back to 0. The rise covers π/2 at 30 per
        // second, about 0.05 s, and the fall covers the rest at 10 per second, about 0.16 s.
        while(t < Mathf.PI)
        {
            screenLight.color = Color.Lerp(c1, c2, Mathf.Sin(t));
            if(t < Mathf.PI / 2)
            {
                t += Time.deltaTime * 30;
            }
            else
            {
                t += Time.deltaTime * 10;
            }
            yield return null;
        }

        screenLight.color = c1;
    }

    IEnumerator Thunder()
    {
        // Delays the sound by 0.5 to 0.75 s after the flash.
        yield return new WaitForSeconds(Random.Range(0.5f, 0.75f));

        RuntimeManager.PlayOneShot(("event:/Dreamland_Thunder"));
    }
}
