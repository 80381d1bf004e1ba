/*
 * Holds an ExplosionScript reference; its trigger handler does nothing.
 */
using UnityEngine;

namespace TANKS
{
	public class ExplosionKillZone : MonoBehaviour
	{
		public ExplosionScript parentScript;

		void OnTriggerEnter2D(Collider2D coll)
		{

		}
	}
}
