using UnityEngine;

/// <summary>
/// Sound hooks of a balloon's parts. jelly is the balloon they belong to: it holds the
/// balloonBumpGround timer that lets a wrecking ball's bump on the balloon be heard only once per
/// half second, however many of its parts are hit.
/// </summary>
public class BalloonSounds : PhysicsObjectEvents
{
    public JellySprite jelly;

    void Awake()
    {
        if (jelly == null)
        {
            jelly = GetComponentInParent<JellySprite>();
        }
    }
}
