/*
 * Destroys its own object delay seconds after Start, via Invoke.
 */
using UnityEngine;

namespace TANKS
{
	public class ExplosionAnimationScript : MonoBehaviour
	{
		public float delay;

		void Start()
		{
			Invoke("Die", delay);
		}

		void Update()
		{

		}

		public void Die()
		{
			Destroy(gameObject);
		}
	}
}
