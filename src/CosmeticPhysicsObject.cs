/*
 * A PhysicsObject subclass that adds nothing to its base.
 */
using UnityEngine;

public class CosmeticPhysicsObject : PhysicsObject
{
}
