using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles unsetting stencil haze++
/// </summary>
public class SmokeStencilHandler : MonoBehaviour
{
    private ParticleSystemRenderer smokeParticleRenderer;

    // Start is called before the first frame update
    void Start()
    {
        smokeParticleRenderer = GetComponent<ParticleSystemRenderer>();
    }

    /// <summary>
    /// Lowers the stencil reference by one every 0.1 s after a 0.25 s delay, starting from 99;
    /// .material gives a per-renderer material instance.
    /// </summary>
    private IEnumerator IncrementRendererID()
    {
        yield return new WaitForSeconds(0.25f);

        int id = 100;
        while (true)
        {
            id--;
            smokeParticleRenderer.material.SetFloat("_Stencil", id);
            yield return new WaitForSeconds(0.1f);
        }

    }


}
