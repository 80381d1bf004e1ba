/*
 * Spins this transform about the rot axis weights. The speed is set from the player's horizontal
 * input and its sign flips when the player is flipped.
 */
using UnityEngine;

public class Propeller : MonoBehaviour
{
	public TankViewUtility view;

	public Vector3 rot;

	public float dampen = 0.95f;

	private float rotSpeed;

	private void FixedUpdate()
	{
		if (view.player.data.controls == null)
		{
			return;
		}
		if (view.player.GetMoveX() != 0f)
		{
			if (view.player.Flipped())
			{
				rotSpeed = view.player.GetMoveX() * -1000f;
			}
			else
			{
				rotSpeed = view.player.GetMoveX() * 1000f;
			}
		}
		else
		{
			// Once input stops, the speed decays every physics step: with the default 0.95 it
			// falls to about 36% after 20 steps.
			rotSpeed *= dampen;
		}
	}

	private void Update()
	{
		base.transform.Rotate(rotSpeed * Time.deltaTime * rot.x, rotSpeed * Time.deltaTime * rot.y, rotSpeed * Time.deltaTime * rot.z);
	}
}
