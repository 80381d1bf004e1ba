/*
 * Bot brain that acts at random. Three independent coroutines started in Start each repeatedly
 * wait a short random time, then randomly jump, toggle fire held, or pick new axis values.
 */
using UnityEngine;
using System.Collections;

namespace TANKS
{
	public class ScrewAroundBot : BotBrain
	{
		
		void Start()
		{
			StartCoroutine(ScrewAroundJump());

			StartCoroutine(ScrewAroundShoot());

			StartCoroutine(ScrewAroundMove());
		}

		private IEnumerator ScrewAroundJump()
		{
			while (true)
			{
				yield return new WaitForSeconds(GameManager.instance.random.Next(2, 5) * 0.1f);

				if (GameManager.instance.CoinFlip())
				{
					Jump(GameManager.instance.CoinFlip());
				}
			}
		}

		private IEnumerator ScrewAroundShoot()
		{
			while (true)
			{
				yield return new WaitForSeconds(GameManager.instance.random.Next(2, 5) * 0.1f);

				SetFireHeld(GameManager.instance.CoinFlip());
			}
		}


		private IEnumerator ScrewAroundMove()
		{
			while (true)
			{
				// While moving it keeps its direction longer (Next(5, 8) tenths of a second) than
				// it stays still; each axis is then set to a random integer from Next(-1, 2).
				if (horizontalAxis == 0)
				{
					yield return new WaitForSeconds(GameManager.instance.random.Next(2, 5) * 0.1f);
				}
				else
				{
					yield return new WaitForSeconds(GameManager.instance.random.Next(5, 8) * 0.1f);
				}

				horizontalAxis = GameManager.instance.random.Next(-1, 2);
				verticalAxis = GameManager.instance.random.Next(-1, 2);
			}
		}
	}
}
