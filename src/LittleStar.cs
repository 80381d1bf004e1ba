/*
 * Toggles a star mesh between hidden and a target scale. Each of Shrink and Grow stops any running
 * animation first, so the latest call wins. Both ease the scale toward its goal each frame, then
 * snap to it exactly once a timer runs out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LittleStar : MonoBehaviour
{
    public Vector3 initScale;
    public MeshRenderer mr;

    private void Start()
    {
        mr = GetComponent<MeshRenderer>();
        mr.enabled = false;
    }

    public void Shrink()
    {
        StopAllCoroutines();
        StartCoroutine(ShrinkCoro());
    }

    IEnumerator ShrinkCoro()
    {
        float t = 0;

        while (t < 1)
        {
            // The timer ends after about 0.2 s; then the scale snaps to zero and the mesh is
            // hidden.
            t += Time.deltaTime * 5;
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, Time.deltaTime * 20);
            yield return null;
        }

        transform.localScale = Vector3.zero;
        mr.enabled = false;
    }

    public void Grow()
    {
        StopAllCoroutines();
        StartCoroutine(GrowCoro());
    }

    IEnumerator GrowCoro()
    {
        mr.enabled = true;

        float t = 0;

        while (t < 1)
        {
            // The mesh is shown first. The timer ends after about 0.5 s, and then the scale snaps
            // to initScale.
            t += Time.deltaTime * 2;
            transform.localScale = Vector3.Lerp(transform.localScale, initScale, Time.deltaTime * 10);
            yield return null;
        }

        transform.localScale = initScale;
    }
}
