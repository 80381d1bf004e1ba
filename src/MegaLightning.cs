/*
 * Draws a jittering ring of points around the object with a LineRenderer. A coroutine started in
 * Start wakes every frequency seconds: while active it moves every other point to a new random
 * radius, alternating the even and odd sets, and pushes all points to the line; otherwise it hides
 * the line. Activate instead places every point at once on a larger ring scaled by
 * activateAmplitude, which the next tick draws.
 */
using UnityEngine;
using System.Collections;

public class MegaLightning : MonoBehaviour
{
    [HideInInspector]
    public LineRenderer lr;

    public bool active = false;
    public int numPositions = 30;
    public float frequency = .1f;

    public float amplitude = 1.0f;
    public float randomAmplitude = 1.0f;

    public float activateAmplitude = 1.2f;

    bool even = false;

    Vector3[] positions;

    void Start()
    {
        lr = GetComponent<LineRenderer>();
        positions = new Vector3[numPositions];

        StartCoroutine(LightningRoutine());
        active = false;
    }

    public void Activate() {
        for (int i = 0; i < numPositions; i++) {
            // Angle of point i in radians; with 30 points they sit 12 degrees apart and the last
            // is at 348 degrees.
            float x = i * 360 * Mathf.Deg2Rad / numPositions;
            positions[i] = transform.position + new Vector3(Mathf.Cos(x), Mathf.Sin(x), 0) * (amplitude * activateAmplitude + GameManager.instance.RandomFloat() * randomAmplitude);
        }

    }

    IEnumerator LightningRoutine()
    {
        while (true)
        {
            if (active)
            {
                lr.enabled = true;
                for (int i = 0; i < numPositions; i++)
                {
                    // Only half the points move per tick, so the shape shifts gradually.
                    if (even == (i % 2 == 0))
                    {
                        float x = i * 360 * Mathf.Deg2Rad / numPositions;
                        positions[i] = transform.position + new Vector3(Mathf.Cos(x), Mathf.Sin(x), 0) * (amplitude + GameManager.instance.RandomFloat() * randomAmplitude);
                    }
                }

                lr.positionCount = numPositions;
                lr.SetPositions(positions);
                even = !even;
            }
            else
            {
                lr.enabled = false;
            }

            yield return new WaitForSeconds(frequency);
        }
    }


}
