/*
 * Spinning block with networked ownership. FixedUpdate eases rb.angularVelocity toward
 * rotationSpeed on the owner or offline, and zeroes it on other peers and in target mode until the
 * clock runs. Shell hits, player hits, cling shot recoil and explosions each add spin from the
 * lever arm and the tangential part of the hit. Each of these plays a throttled creak, and each
 * can hand ownership to the responsible player. preventSoundOverlap counts physics steps between
 * creaks.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

public class RotatingBlock : TreadnautsObject {
    [HideInInspector] public Rigidbody2D rb;
    private Vector3 pos;
    public float rotationSpeed = 0f;
    public bool randomDir = false;
    /// <summary>
    /// Physics steps left before another creak may play; set to 60 after a creak and decremented
    /// each FixedUpdate.
    /// </summary>
    int preventSoundOverlap = 0;

    public float strength = 40;
    public float shellStrength = 10;
    private float clingShotMultiplier = 30;
    private float explodeMultiplier = 25;

    // Use this for initialization
    void Start() {
        rb = GetComponent<Rigidbody2D>();

        if (randomDir) {
            // Reverses the spin direction half the time, using UnityEngine.Random.
            if (Random.value > 0.5f) {
                rotationSpeed = -rotationSpeed;
            }
        }
    }

    // Update is called once per frame
    void FixedUpdate() {

        if (NetworkManager.Online()) {
            // Online, before level initialization or during the countdown, spin is reset to zero
            // before the easing step below.
            if (!GameManager.instance.levelInitialized || GUIManager.instance.countdownActive) {
                rb.angularVelocity = 0;
            }
        }

        if(GameManager.IsTargetMode() && !TargetManager.instance.startClock) {
            rb.angularVelocity = 0;
            // Returning here also skips the sound-counter decrement, so the counter pauses as
            // well.
            return;
        }

        if ((photonView != null && photonView.isMine) || NetworkManager.Online()==false) {
            // Eases by a fixedDeltaTime fraction each step. For example, with a step of 0.02, a
            // current spin of 0 and a target of 100, the spin becomes 2 after one step.
            rb.angularVelocity = Mathf.Lerp(rb.angularVelocity, rotationSpeed, Time.fixedDeltaTime);
        } else {
            rb.angularVelocity = 0;
        }

        if (preventSoundOverlap > 0) {
            preventSoundOverlap--;
        }
    }



    void OnCollisionEnter2D(Collision2D other) {
        if (other.gameObject.CompareTag("Shell")) {
            var heading = (transform.position - (Vector3)other.contacts[0].point);
            var circDir = (Quaternion.Euler(0, 0, 90)*heading.normalized);
            var dirToSpin = Vector2.Dot(other.contacts[0].normal, circDir);

            // Heading runs from the contact to the centre, and its 90° turn is the tangent; the
            // dot product gives the normal's tangential share in −1..1. Atan2(d, 1) maps that
            // share to at most ±0.785, which is then multiplied by the lever arm. For example, d =
            // 1 at distance 2 with shellStrength 10 gives about −15.7.
            var angleChange = (Mathf.Atan2(dirToSpin, 1) * Vector2.Distance(other.contacts[0].point, transform.position)) * -shellStrength;
            rb.angularVelocity += angleChange;
            PlayWindmillCreak(angleChange);

            //Owner change if fast enough
            if(ownedByPlayer == -1 && Mathf.Abs(angleChange) > 10)
            { 
                // Ownership passes only to shells hitting an unowned block hard enough, and any
                // exception raised while reading the shooter is discarded.
                try {
                    ChangeOwner(other.gameObject.GetComponent<ShellScript>().daddy.playerNum);
                } catch {

                }
            }
            
        } else if (other.gameObject.CompareTag("Player")) {
            var heading = (transform.position - (Vector3)other.contacts[0].point);
            var circDir = (Quaternion.Euler(0, 0, 90) * heading.normalized);
            var dirToSpin = Vector2.Dot(other.contacts[0].normal, circDir);

            var playerAngle = other.gameObject.GetComponent<Player>().prevVelocity;
            // Only player speed above 15 counts: a speed of 20 gives 2 × 5 = 10, and 15 or less
            // adds no spin.
            var angleChange = (Mathf.Atan2(dirToSpin, 1) * Vector2.Distance(other.contacts[0].point, transform.position)) * -(2 * Mathf.Max(0, playerAngle.magnitude - 15));
            rb.angularVelocity += angleChange;
            PlayWindmillCreak(angleChange);
            other.gameObject.GetComponent<Player>().prevVelocity = Vector3.zero;

            // Player hits always take ownership.
            ChangeOwner(other.gameObject.GetComponent<Player>().data.playerNum);
        }
    }

    public void ClingShotRecoil(Vector3 dir, float dot, Vector3 pos, int player, float multiplier) {
        Debug.Log("Multiplier:"+multiplier);
        var heading = (transform.position - pos);
        var circDir = (Quaternion.Euler(0, 0, 90) * heading.normalized);
        var dirToSpin = Vector2.Dot(dir, circDir);

        // Max(0, …) ensures a negative multiplier adds no spin.
        var angleChange = (Mathf.Atan2(dirToSpin, 1) * Vector2.Distance(pos, transform.position)) * -Mathf.Max(0, multiplier * clingShotMultiplier);
        rb.angularVelocity += angleChange;
        PlayWindmillCreak(angleChange);

        ChangeOwner(player);
    }

    public void Explode(Vector3 dir, float dot, Vector3 pos, int player, float multiplier) {
        var heading = (transform.position - pos);
        var circDir = (Quaternion.Euler(0, 0, 90) * heading.normalized);
        var dirToSpin = Vector2.Dot(dir, circDir);

        var angleChange = (Mathf.Atan2(dirToSpin, 1) * Vector2.Distance(pos, transform.position)) * -Mathf.Max(0, multiplier * explodeMultiplier);
        rb.angularVelocity += angleChange;
        PlayWindmillCreak(angleChange);

        ChangeOwner(player);
    }

    public void PlayWindmillCreak(float velocity) {

        velocity = Mathf.Abs(velocity);

        // Creaks need at least 5 units of spin change, and none may have played in the last 60
        // steps.
        if (Mathf.Abs(velocity) >= 5 && preventSoundOverlap == 0) {
            var firePropIns = RuntimeManager.CreateInstance("event:/Windmill_Bullet");
            ParameterInstance masterVol;
            firePropIns.getParameter("masterVol", out masterVol);
            // Volume grows with the spin change; for example, 45 gives 0.5.
            masterVol.setValue(velocity / 90);
            firePropIns.set3DAttributes(RuntimeUtils.To3DAttributes(MusicManager.instance.normalizeSoundPosition(transform.position)));
            firePropIns.start();
            // A released FMOD instance is freed once playback ends.
            firePropIns.release();
            preventSoundOverlap = 60;
        }
    }
}
