/*
 * Component holding a public touching flag; it runs no logic itself.
 */
using UnityEngine;

namespace TANKS
{
	public class Detector : MonoBehaviour
	{
		public bool touching;

		void Start()
		{

		}

		void Update()
		{

		}
	}
}
