/*
 * Draws the ball's electric visuals with line renderers. One jagged arc runs from the ball to each
 * target player, redrawn on a fixed interval, and a jittered ring around the ball can also be
 * drawn. Init creates the disabled arc renderers, and Start enables them, seeds the random
 * generator, starts the redraw coroutine and precomputes the ring points. Arc and ring colours
 * follow the ball owner's player colour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LightningBolt : MonoBehaviour
{
    public LightningBall tesla;
    public LineRenderer lightRenderer { get; set; }

    public LineRenderer radialRenderer;

    public LineRenderer[] lineRenderer;

    public int Index { get; private set; }

    public bool IsActive { get; private set; }

    int radialSegments = 40;

    public float size = 1;

    /// <summary>
    /// Unit-free ring template of radius 9, scaled by size when drawn; its length must match
    /// radialSegments.
    /// </summary>
    private Vector2[] circle = new Vector2[40];
    
    public float SegmentLength;

    public float amplitude = 0.4f;

    public System.Random rand;

    public float updateTime = 0.1f;

    public void Init(int lineRendererCount, GameObject lineRendererPrefab, GameObject lightRendererPrefab, Transform tf)
    {
        // Renderers are parented to tf and stay hidden until Activate enables them.
        lineRenderer = new LineRenderer[lineRendererCount];

        for (int i = 0; i < lineRendererCount; i++)
        {
            GameObject line = Instantiate(lineRendererPrefab);

            lineRenderer[i] = line.GetComponent<LineRenderer>();

            lineRenderer[i].transform.SetParent(tf);

            lineRenderer[i].enabled = false;
        }

        IsActive = false;
    }

    void Start()
    {
        Activate();

        rand = new System.Random();

        StartCoroutine(UpdateLightning());

        const float RADIUS = 9;

        for (int i = 0; i < radialSegments; i++)
        {
            circle[i] = new Vector3(Mathf.Cos(i * Mathf.PI * 2 / radialSegments) *
                                    RADIUS, Mathf.Sin(i * Mathf.PI * 2 / radialSegments) *
                                    RADIUS, 0.0f);
        }
    }

    IEnumerator UpdateLightning()
    {
        while (true)
        {
            // Arcs are drawn only for one to three targets; with zero targets, or four or more,
            // every renderer is cleared. Slots beyond the target count, or holding a null target,
            // are cleared individually.
            if (tesla.targetPlayers.Count > 0 && tesla.targetPlayers.Count < 4)
            {
                for (int i = 0; i < lineRenderer.Length; i++)
                {
                    if (i < tesla.targetPlayers.Count && tesla.targetPlayers[i] != null)
                    {
                        DrawLightning(i, transform.position, tesla.targetPlayers[i].transform.position);
                    }
                    else
                    {
                        ClearLightning(i);
                    }
                }
            }
            else
            {
                for (int i = 0; i < lineRenderer.Length; i++)
                {
                    ClearLightning(i);
                }
            }

            // Redrawing every updateTime seconds (0.1 by default) instead of every frame makes the
            // arcs flicker at a fixed rate.
            yield return new WaitForSeconds(updateTime);
        }
    }

    IEnumerator UpdateRadial()
    {
        while (true)
        {
            DrawRadialLightning();
            yield return new WaitForSeconds(updateTime);
        }
    }

    private void ClearLightning(int i)
    {
        lineRenderer[i].positionCount = 0;
    }

    /// <summary>
    /// Activates da lightning!
    /// </summary>
    public void Activate()
    {
        for(int i = 0; i < lineRenderer.Length; i++)
        {
            lineRenderer[i].enabled = true;
        }

        IsActive = true;
    }

    public void DrawRadialLightning()
    {
        if (size > 0)
        {
            int segs = radialSegments;
            if (tesla.owner > -1)
            {
                radialRenderer.startColor = GameManager.instance.activePlayers[tesla.owner].GetColor();
                radialRenderer.endColor = GameManager.instance.activePlayers[tesla.owner].GetColor();
            }
            radialRenderer.positionCount = segs + 1;
            Vector2 final = Vector2.zero;
            for (int i = 0; i < segs; i++)
            {
                Vector2 point = (Vector2)transform.position + circle[i] * size;
                // Each point is offset by a random amount in [0, amplitude) on both axes, so the
                // jitter only pushes up and right and never down or left.
                final = new Vector2(point.x + (float)rand.NextDouble() * amplitude, point.y + (float)rand.NextDouble() * amplitude);
                radialRenderer.SetPosition(i, (Vector3)final - Vector3.forward);
            }
            // The extra final position copies the first point so the ring closes.
            radialRenderer.SetPosition(segs, radialRenderer.GetPosition(0) - Vector3.forward);
        }
        else
        {
            radialRenderer.positionCount = 0;
        }
    }

    public void DrawLightning(int i, Vector2 source, Vector2 target)
    {
        float distance = Vector2.Distance(source, target);
        int segments = 5;
        if (distance > SegmentLength)
        {
            // The point count grows with distance. For example, distance 10 with SegmentLength 3
            // gives floor(3.33) + 2 = 5 points, while any distance not over SegmentLength gives 4,
            // replacing the initial 5.
            segments = Mathf.FloorToInt(distance / SegmentLength) + 2;
        }
        else
        {
            segments = 4;
        }
        if (tesla.owner > -1)
        {
            lineRenderer[i].startColor = GameManager.instance.activePlayers[tesla.owner].GetColor();
            lineRenderer[i].endColor = GameManager.instance.activePlayers[tesla.owner].GetColor();
        }
        lineRenderer[i].positionCount = segments;
        lineRenderer[i].SetPosition(0, source);

        Vector2 final = source;
        for (int j = 1; j < segments - 1; j++)
        {
            // Interior points sit at j/segments along the line. With 5 points they land at 1/5,
            // 2/5 and 3/5, so the last leg to the target is the longest. Each point is jittered by
            // up to ±amplitude on each axis.
            Vector2 point = Vector2.Lerp(source, target, (float)j / segments);
            final = new Vector2(point.x + ((float)rand.NextDouble() * 2 - 1) * amplitude, point.y + ((float)rand.NextDouble() * 2 - 1) * amplitude);
            lineRenderer[i].SetPosition(j, final);
        }

        lineRenderer[i].SetPosition(segments - 1, target);
    }
} 
