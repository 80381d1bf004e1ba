using UnityEngine;

/// <summary>
/// A floating screen island. After a bump against the ground or another screen it counts
/// screenBumpGround down from screenBumpCooldown, and ScreenIslandSounds stays quiet until it
/// reaches 0, so a screen rattling on the ground does not play a bump every contact.
/// </summary>
public class ScreenPhysicsObject : PhysicsObject
{
    [HideInInspector]
    public float screenBumpGround;
    public float screenBumpCooldown = 0.5f;

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        if (screenBumpGround > 0)
        {
            screenBumpGround = Mathf.Max(0, screenBumpGround - Time.fixedDeltaTime);
        }
    }

    protected override void OnCollisionEnter2D(Collision2D other)
    {
        // The sounds read the cool-down first, so the bump that starts it is still heard.
        base.OnCollisionEnter2D(other);
        bool ground = other.gameObject.layer == 18 || other.gameObject.layer == 19;
        if ((ground && other.relativeVelocity.magnitude >= 1) || other.gameObject.GetComponent<ScreenPhysicsObject>())
        {
            screenBumpGround = screenBumpCooldown;
        }
    }
}
