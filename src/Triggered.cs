/*
 * Base for objects that react to a trigger; Trigger does nothing unless a subclass overrides it.
 */
using UnityEngine;

public class Triggered : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }

    public virtual void Trigger()
    {

    }
}
