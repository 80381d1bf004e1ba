/*
 * Base for explosion reactions; Explode is empty until overridden, and Awake records the instance.
 */
using UnityEngine;

public class ExplosionInfluencedBehaviour : MonoBehaviour
{
    public static ExplosionInfluencedBehaviour instance;

    private void Awake()
    {
        instance = this;
    }

    public virtual void Explode()
    {
    }
}
