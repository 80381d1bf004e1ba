/*
 * Applies forces and deadly hits from a linked physics object to players who touch this collider.
 * If the contact normal points along the player's up axis, the object bumps the player unless the
 * player is standing on it. A deadly object can also kill the player and credit its owner.
 * Separately, a grounded player who is not standing on the object gets a kick force whatever the
 * contact direction.
 */
using UnityEngine;

public class PhysicsObjectKinematic : MonoBehaviour
{
	[HideInInspector]
	public PhysicsObject parentObject;

	private void OnCollisionEnter2D(Collision2D other)
	{
		// Without a linked parent there is no object to take forces from, so the collision is
		// ignored.
		if (!(parentObject != null))
		{
			return;
		}
		Player hitPlayer = other.gameObject.GetComponent<Player>();
		if (hitPlayer)
		{
			if (Vector3.Dot(hitPlayer.transform.up, other.contacts[0].normal) > 0f)
			{
				if (!parentObject.Equals(hitPlayer.ground.raycastGroundPhysicsObject))
				{
					parentObject.BumpForce(hitPlayer, other);
				}
				if (parentObject.deadly)
				{
					Vector2 pointVelocity = parentObject.rb.GetPointVelocity(other.contacts[0].point);
					Debug.Log("Collision Velocity: " + (pointVelocity * (Vector2.Dot(pointVelocity.normalized, ((Vector2)other.transform.position - other.contacts[0].point).normalized) + 1f)).magnitude);
					// Scales the contact point's velocity by one plus the cosine between it and
					// the direction from the contact to the player's centre. A head-on hit at 5
					// counts as 10, a sideways one stays at 5, and one moving away counts as 0.
					Vector2 impactVelocity = pointVelocity * (Vector2.Dot(pointVelocity.normalized, ((Vector2)other.transform.position - other.contacts[0].point).normalized) + 1f);
					// A kill needs both enough impact speed and the player touching static terrain
					// at the same moment.
					if (impactVelocity.magnitude >= parentObject.deadlyVelocity && hitPlayer.touchingStaticTerrain)
					{
						int owner = parentObject.GetOwner(hitPlayer.data.playerNum);
						PlayerData ownerData = GameManager.instance.GetPlayer(owner);
						Vector2 normal = other.contacts[0].normal;
						// Stats and the achievement are credited only if Die returns true and the
						// owner has player data.
						if (hitPlayer.Die(Player.ReasonForDeath.PhysicsObject, owner, false, true, Mathf.Atan2(normal.y, normal.x), false, 0) && ownerData)
						{
							Debug.Log("PHYSICS KILL TYPE 3");
							ownerData.stats[PlayerData.Stat.physicsKills] += 1f;
							AchievementManager.instance.IncrementAchievement("Phynessed", 1, true, ownerData);
						}
						Randall randall = GetComponentInParent<Randall>();
						if (randall)
						{
							randall.Squanch();
						}
					}
				}
			}
			// This check is independent of the contact direction above, so one collision can cause
			// both a bump and a kick.
			if (hitPlayer.ground.grounded && !parentObject.Equals(hitPlayer.ground.raycastGroundPhysicsObject))
			{
				parentObject.KickForce(hitPlayer, other);
			}
		}
	}
}
