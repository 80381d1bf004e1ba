/*
 * Drives a foliage sprite that gets pressed down and springs back. SmushGrass and ExplodeGrass
 * start the Smush coroutine, while UnSmushGrass and UnExplodeGrass start UnSmush, and each first
 * stops running coroutines so only one animation moves the transform. Dandelion pieces, marked by
 * a nonzero type, burst into petals and are destroyed when smushed with killDandelion, and snow
 * stays flat once smushed. Poses are eased back to the position and scale recorded in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(BoxCollider2D))]
public class FoliageWaver : MonoBehaviour
{
    private Renderer _rend;

    // type Register. zero if not a dandelion piece
    [HideInInspector]
    public int type;

    private Vector3 initPos;
    private Vector3 initScale;

    private bool smushed = false;
    private bool smushing = false;
    private bool unsmushing = false;

    public bool isSnow;

    public bool destructible;

    MaterialPropertyBlock mpb;

    const string rotation = "_Rotation";


    /// <summary>
    /// In edit mode only sorting is applied. The rest pose and the property block, which SetColor
    /// also writes to, are set up only while playing, and the shader rotation is passed in radians.
    /// </summary>
    void Awake()
    {
        if (!Application.isPlaying)
        {
            GetComponent<Renderer>().sortingLayerName = "Frg";
            GetComponent<Renderer>().sortingOrder = 2;
        }
        else
        {
            initPos = transform.position;
            initScale = transform.localScale;

            _rend = GetComponent<Renderer>();
            _rend.sortingLayerName = "Frg";
            _rend.sortingOrder = 2;

            mpb = new MaterialPropertyBlock();
            mpb.SetFloat(rotation, transform.eulerAngles.z * Mathf.Deg2Rad);
            _rend.SetPropertyBlock(mpb);
        }
    }

    public void SetColor(int i)
    {
        // Stores i + 1 so that zero stays free for plain grass, and die and the petal bursts undo
        // the offset with type - 1.
        type = i + 1;
        mpb.SetColor("_Color2", TerrainManager.instance.terrain.petalColors[i]);
        _rend.SetPropertyBlock(mpb);
    }

    public void SmushGrass()
    {
        if (!smushed)
        {
            StopAllCoroutines();
            StartCoroutine(Smush());
            if (isSnow)
            {
                smushed = true;
            }
        }
    }

    public void ForceExplode(float delay)
    {
        CancelInvoke();
        StopAllCoroutines();
        // CancelInvoke drops any pending UnExplodeGrass, so the piece cannot spring back before it
        // dies after half the delay.
        Invoke("die", delay / 2);
    }

    private void die()
    {
        ParticleManager.instance.petalBurst(transform.position, transform.eulerAngles.z, type - 1);
        Destroy(gameObject);
    }

    public void ExplodeGrass(Vector3 position, float killRadius, float delay, bool killDandelion)
    {
        if (destructible && Vector2.Distance(position, transform.position) < killRadius + 1)
        {
            Destroy(gameObject);
        }

        if (!smushed)
        {
            StopAllCoroutines();
            StartCoroutine(Smush(30, killDandelion, delay));
        }

        // Plain grass, or any piece when dandelions survive, springs back 0.15 s after its smush
        // begins.
        if (!killDandelion || type == 0)
        {
            Invoke("UnExplodeGrass", delay + 0.15f);
        }
    }

    IEnumerator Smush(float speed = 5f, bool killDandelion = true, float delay = 0f)
    {
        yield return new WaitForSeconds(delay);

        // The wait above used the full delay, and this clamped copy sets the pose. A delay of 0
        // drops the piece 0.25 units to 75% of its current height, 0.1 drops it 0.15 to 85%, and
        // 0.25 or more leaves it in place at full height.
        delay = Mathf.Min(delay, 0.25f);

        smushing = true;
        if (type > 0)
        {
            if (killDandelion)
            {
                ParticleManager.instance.petalBurst(transform.position, transform.eulerAngles.z, type - 1);
                smushed = true;
            }
        }

        GetComponent<BoxCollider2D>().size = new Vector2(0.21f, 1.5f);

        Vector3 finalPos = initPos - transform.up * (0.25f -delay);
        Vector3 finalScale = new Vector3(transform.localScale.x, transform.localScale.y * (0.75f + delay), 1);

        if (type != 0)
        {
            if (killDandelion)
            {
                finalScale.y = 0;
            }
        }

        // t grows by speed per second and also feeds Lerp from the current pose, so the motion
        // eases out. At speed 5 and 60 fps, t reaches 1 in about 12 frames, and at that point the
        // pose equals the target.
        float t = 0;
        while (t < 0.3f)
        {
            t += Time.deltaTime * speed;
            transform.localScale = Vector3.Lerp(transform.localScale, finalScale, t);
            transform.position = Vector3.Lerp(transform.position, finalPos, t);
            yield return null;
        }

        smushing = false;

        while (t < 1f)
        {
            t += Time.deltaTime * speed;
            transform.localScale = Vector3.Lerp(transform.localScale, finalScale, t);
            transform.position = Vector3.Lerp(transform.position, finalPos, t);
            yield return null;
        }

        if (type != 0)
        {
            if (killDandelion)
            {
                Destroy(gameObject);
            }
        }
    }

    public void UnSmushGrass()
    {
        // Only plain grass springs back on trigger exit, and snow has its motion stopped but stays
        // flat.
        if (type == 0)
        {
            StopAllCoroutines();

            if (!isSnow)
            {
                StartCoroutine(UnSmush());
            }
        }
    }

    public void UnExplodeGrass()
    {
        StopAllCoroutines();
        if (!isSnow)
        {
            StartCoroutine(UnSmush());
        }
    }

    IEnumerator UnSmush()
    {
        GetComponent<BoxCollider2D>().size = new Vector2(0.21f, 0.6f);

        float t = 0;

        while (t < 1f)
        {
            t += Time.deltaTime * 5f;
            transform.localScale = Vector3.Lerp(transform.localScale, initScale, t);
            transform.position = Vector3.Lerp(transform.position, initPos, t);
            yield return null;
        }
    }
}
