using System.Collections;
using UnityEngine;

/// <summary>
/// One straight stretch of a sniper beam (Player.Snipe spawns one per bounce). It decides what a
/// beam does to what it crosses, draws itself and fades away. A spooky beam is only a ghost: once
/// the spooky time is over, the real beam is fired along the same line.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class Laser : MonoBehaviour
{
    public LineRenderer lr;

    /// <summary>
    /// Seconds the beam takes to fade out once drawn.
    /// </summary>
    public float fadeTime = 0.35f;
    /// <summary>
    /// Alpha of a spooky (ghost) beam.
    /// </summary>
    public float spookyAlpha = 0.3f;

    [HideInInspector]
    public PlayerData data;
    [HideInInspector]
    public bool big;
    [HideInInspector]
    public float size;
    [HideInInspector]
    public bool spooky;
    [HideInInspector]
    public float charge;
    [HideInInspector]
    public bool firstShot;

    public const int IGNORE = 0;
    public const int HIT = 1;
    public const int HIT_AND_STOP = 2;

    void Awake()
    {
        if (lr == null)
        {
            lr = GetComponent<LineRenderer>();
        }
        if (lr != null)
        {
            lr.enabled = false;
        }
    }

    public void InitLaser(PlayerData data, bool big, float size, bool spooky, float charge, bool firstShot)
    {
        this.data = data;
        this.big = big;
        this.size = size;
        this.spooky = spooky;
        this.charge = charge;
        this.firstShot = firstShot;
    }

    /// <summary>
    /// Applies the beam to one thing it crossed: 0 the beam ignores it, 1 it was hit and the beam
    /// goes on, 2 it was hit and the beam ends there. A tank that can be killed is killed here (the
    /// shooter's Snipe never calls Die) and the beam goes through it; a shield takes the hit and
    /// ends the beam. Teammates, the dead, and the shooter's own tank (except on a bounce with
    /// Suicides on) are ignored.
    /// </summary>
    public int CheckLaserHit(PlayerData shooter, RaycastHit2D hit, Vector3 dir)
    {
        if (hit.collider == null || hit.collider.isTrigger)
        {
            return IGNORE;
        }

        Player p = hit.rigidbody != null ? hit.rigidbody.GetComponent<Player>() : null;
        if (p == null)
        {
            // Props are set off or broken; the beam carries on through them.
            IExplodable exp = hit.collider.GetComponent(typeof(IExplodable)) as IExplodable;
            if (exp != null)
            {
                exp.Trigger(ExplosionScript.ExplosionType.DirectHit, shooter ? shooter.playerNum : -1);
                return HIT;
            }
            Target target = hit.collider.GetComponent<Target>();
            if (target != null)
            {
                target.Break();
                return HIT;
            }
            return IGNORE;
        }

        if (p.dead || p.data == null || shooter == null)
        {
            return IGNORE;
        }

        bool self = p.data == shooter;
        if (self && (firstShot || !shooter.ModActive(ModManager.Mod.Suicides)))
        {
            return IGNORE;
        }
        if (!self && !shooter.CanKill(p.data))
        {
            return IGNORE;
        }
        if (p.invincible)
        {
            // Hit but unhurt: Snipe ends the beam on an invincible tank.
            return HIT;
        }

        bool killed = p.Die(self ? Player.ReasonForDeath.Suicide : Player.ReasonForDeath.Shot, shooter.playerNum);
        if (killed)
        {
            p.data.killedByShellID = GetInstanceID();
            return HIT;
        }
        return HIT_AND_STOP;
    }

    /// <summary>
    /// Draws the beam from start to end in the shooter's colour, then fades it out and removes it.
    /// </summary>
    public void StartLaser(Vector3 start, Vector3 end, Color color)
    {
        if (lr == null)
        {
            lr = GetComponent<LineRenderer>();
        }
        if (spooky)
        {
            color.a *= spookyAlpha;
        }
        lr.useWorldSpace = true;
        lr.positionCount = 2;
        lr.SetPosition(0, start);
        lr.SetPosition(1, end);
        lr.widthMultiplier = size * 2;
        lr.startColor = color;
        lr.endColor = color;
        lr.enabled = true;
        StopAllCoroutines();
        StartCoroutine(Fade(start, end, color));
    }

    IEnumerator Fade(Vector3 start, Vector3 end, Color color)
    {
        float t = 0;
        while (t < 1)
        {
            t += Time.deltaTime / Mathf.Max(fadeTime, 0.0001f);
            Color c = new Color(color.r, color.g, color.b, color.a * (1 - Mathf.Clamp01(t)));
            lr.startColor = c;
            lr.endColor = c;
            lr.widthMultiplier = size * 2 * (1 - Mathf.Clamp01(t) * 0.5f);
            yield return null;
        }
        lr.enabled = false;

        if (spooky && firstShot && data != null)
        {
            // The ghost beam showed the line; the real one follows it once the spooky time is over.
            float wait = (data.settings != null ? data.settings.spookyShellTime : 0) - fadeTime;
            if (wait > 0)
            {
                yield return new WaitForSeconds(wait);
            }
            if (data != null && data.player != null && !data.player.dead)
            {
                data.player.SpookySnipe(start, (end - start).normalized, charge);
            }
        }
        Destroy(gameObject);
    }
}
