/*
 * Drives a player's cursor while that player's data has no live player object: stick input pushes
 * the Rigidbody2D, and a fire press spawns a bomb target once recharged. The SpawnTargets
 * coroutine and Update share the ready flag. Update clears it when it fires, and the coroutine
 * sees that, waits, fades the center dot back in and sets it again. Firing while not ready plays a
 * dry-fire sound and a flash pulse. The object deletes itself when the game is over, when data is
 * null or when data.player is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AfterlifeTarget : MonoBehaviour {

    /// <summary>
    /// Force applied each physics step at full stick; CorrectBounds pushes back at twice this.
    /// </summary>
    public float moveForce;
    /// <summary>
    /// Total seconds from a shot to ready again, including the 0.5 s dot fade; 2 gives a 1.5 s wait
    /// then the fade.
    /// </summary>
    public float rechargeDelay;
    /// <summary>
    /// Distance in screen pixels from each edge where CorrectBounds starts pushing inward.
    /// </summary>
    public float screenMargin;

    [HideInInspector]
    public PlayerData data;

    Rigidbody2D rb;
    public GameObject targetPrefab;
    [HideInInspector]
    SpriteRenderer spr;
    public SpriteRenderer dotspr;
    public AnimationCurve flashCurve;
    public GameObject borderObject;
    public GameObject centerDot;

    /// <summary>
    /// Set only by SpawnTargets and cleared by Update when a target is fired.
    /// </summary>
    public bool ready;

    Vector3 initScale;
    Vector3 bigScale;

    // Use this for initialization
    void Awake () {
        rb = GetComponent<Rigidbody2D>();
        spr = borderObject.GetComponent<SpriteRenderer>();
        dotspr = centerDot.GetComponent<SpriteRenderer>();

        initScale = transform.localScale;
        // Peak size of the Flash pulse, 1.5 times the starting scale.
        bigScale = transform.localScale * 1.5f;
    }
	
	void Start () {
        StartCoroutine(SpawnTargets());

        // data must be assigned after instantiation and before Start, or the cursor destroys
        // itself here.
        if (GameManager.instance.GameOver() || data == null)
        {
            Destroy(gameObject);
        }

        if(data != null)
        {
            spr.color = data.character.color;
            // The dot starts fully transparent in the player's color so that FadeInDot can raise
            // its alpha.
            dotspr.color = new Color(data.character.color.r, data.character.color.g, data.character.color.b, 0);
        }
	}

    void Delete()
    {
        if (dotspr)
        {
            dotspr.enabled = false;
        }
        Destroy(gameObject);
    }
	void Update () {

        if (GameManager.instance.GameOver() || data == null)
        {
            Delete();
            return;
        }
		if(data != null)
        {
            // Once the player object exists again the cursor is no longer needed.
            if(data.player)
            {
                Delete();
                return;
            }
            // Rewritten every frame, so data.deathTarget refers to this cursor for as long as it
            // lives.
            data.deathTarget = gameObject;

            // Clearing ready is what makes SpawnTargets start the next recharge.
            if (data.controls.FirePressed() && ready)
            {
                SpawnTarget();
                ready = false;
            }
            else if(data.controls.FirePressed())
            {
                FMODUnity.RuntimeManager.PlayOneShot("event:/Afterlife_Dryfire", MusicManager.instance.normalizeSoundPosition(transform.position));
                StopCoroutine(Flash());
                StartCoroutine(Flash());
            }
        }

    }

    private void FixedUpdate()
    {
        if (data != null && !data.DecidingEmote())
        {
            Vector2 axis = new Vector2(data.controls.GetHorizontalAxis(), data.controls.GetVerticalAxis());
            // Only input longer than 0.8 is normalized, so light tilts give proportionally less
            // force; (0.9, 0.9) has length 1.27 and becomes (0.707, 0.707).
            if (axis.magnitude > 0.8)
            {
                axis.Normalize();
            }
            //Determine if sideways
            if (CameraController.GetCamera().transform.rotation.eulerAngles.z > 100)
            {
                axis = -axis;
            }
            rb.AddForce(axis * moveForce);
        }
        // Runs even with no data, so the cursor stays pushed toward the screen.
        CorrectBounds();
    }

    void CorrectBounds()
    {
        Camera cam = CameraController.GetCamera();
        // Each axis is checked on its own, so in a corner two forces apply; with a width of 1920
        // and a margin of 50, x above 1870 pushes left.
        Vector2 screenPos = cam.WorldToScreenPoint(transform.position);
        if(screenPos.x > cam.pixelWidth - screenMargin)
        {
            rb.AddForce((Vector3.left * moveForce * 2));
        }
        if(screenPos.x < screenMargin)
        {
            rb.AddForce((Vector3.right * moveForce * 2));
        }
        if(screenPos.y > cam.pixelHeight - screenMargin)
        {
            rb.AddForce((Vector3.down * moveForce * 2));
        }
        if(screenPos.y < screenMargin)
        {
            rb.AddForce((Vector3.up * moveForce * 2));
        }
    }

    IEnumerator Flash()
    {
        float t = 0;
        while(t < 1)
        {
            // Advancing t by five times the frame time makes the pulse last about 0.2 s;
            // flashCurve maps t to the blend amount.
            t += Time.deltaTime * 5;
            spr.color = Color.Lerp(data.character.color, data.character.color * 1.5f, flashCurve.Evaluate(t));
            transform.localScale = Vector3.Lerp(initScale, bigScale, flashCurve.Evaluate(t));
            yield return null;
        }
        // Restores the exact base color and scale, since the last curve sample may not land on
        // them.
        spr.color = data.character.color;
        transform.localScale = initScale;
    }

    IEnumerator SpawnTargets()
    {
        centerDot.SetActive(true);
        // SpawnTarget detaches the dot at the shot position, so it is re-parented and centered
        // before each fade-in.
        dotspr.transform.SetParent(transform);
        dotspr.transform.localPosition = Vector3.zero;
        StartCoroutine(FadeInDot());
        yield return new WaitForSeconds(0.5f);
        ready = true;
        while (true)
        {
            if(!ready)
            {
                // Subtracts the 0.5 s fade that follows, so a full cycle totals rechargeDelay.
                yield return new WaitForSeconds(rechargeDelay - 0.5f);
                centerDot.SetActive(true);
                dotspr.transform.SetParent(transform);
                dotspr.transform.localPosition = Vector3.zero;
                StartCoroutine(FadeInDot());
                yield return new WaitForSeconds(0.5f);
                ready = true;
            }
            yield return null;
        }
    }
    /// <summary>
    /// Creates a BombTarget at the cursor, networked through Photon with instantiation data { true,
    /// playerNum } when online, otherwise from targetPrefab, then links it to this player and
    /// cursor.
    /// </summary>
    void SpawnTarget()
    {
        Debug.Log("Initializing target...");
        if(data == null)
        {
            Debug.Log("Initialization failed.");
            return;
        }
        BombTarget newTarget;

        if (NetworkManager.Online())
        {
            newTarget = PhotonNetwork.Instantiate("PlayerBombTarget", transform.position, Quaternion.identity, 0, new object[] { true, data.playerNum }).GetComponent<BombTarget>();
        }
        else
        {
            newTarget = Instantiate(targetPrefab, transform.position, Quaternion.identity).GetComponent<BombTarget>();
        }
        newTarget.daddy = data;
        newTarget.transform.SetParent(transform);
        newTarget.playerSpawned = true;
        FMODUnity.RuntimeManager.PlayOneShot("event:/Afterlife_Target_Trigger", MusicManager.instance.normalizeSoundPosition(transform.position));
        // Leaves the dot where the shot was fired while the cursor moves on.
        dotspr.transform.SetParent(null);
        StopCoroutine(Flash());
        StartCoroutine(Flash());
        newTarget.buddyTargetScript = this;
        // The target ends up unparented in world space, at the cursor's position.
        newTarget.transform.SetParent(null);
        Debug.Log("Initialization succeeded.");
    }
    IEnumerator FadeInDot()
    {
        dotspr.color = new Color(data.character.color.r, data.character.color.g, data.character.color.b, 0);
        float startTime = Time.time;
        // Alpha rises linearly over 0.5 s; 0.25 s in, it is 0.5.
        while(Time.time <= startTime + 0.5f)
        {
            dotspr.color = new Color(dotspr.color.r, dotspr.color.g, dotspr.color.b, (Time.time - startTime) / 0.5f);
            yield return null;
        }
        // Forces full opacity, since the loop's last frame can stop just short of 1.
        dotspr.color = new Color(dotspr.color.r, dotspr.color.g, dotspr.color.b, 1);
        FMODUnity.RuntimeManager.PlayOneShot("event:/Reload", MusicManager.instance.normalizeSoundPosition(transform.position));
    }

    private void OnDestroy()
    {
        // Stops the endless SpawnTargets loop and any running fades or flashes along with the
        // object.
        StopAllCoroutines();
    }
}
