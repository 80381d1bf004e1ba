/*
 * Builds a decaying random camera-shake offset each LateUpdate from an accumulated amount, and
 * exposes it scaled to the camera's horizontal size.
 */
using UnityEngine;

public class ShakeManager : MonoBehaviour {

	public static ShakeManager instance;

	Vector2 shakeVector;
	float shake = 0;
	float shakeDecay = 6f;
	float maxShake = 2f;

	CameraFit fit;
	float shakeMultiplier = 1f/28f;
	public static bool shakeEnabled = true;

	void Awake () {
		instance = this;
		if (CameraController.GetCamera () != null)
		{
			fit = CameraController.GetCamera ().GetComponent<CameraFit> ();
		}
	}

	void OnLevelWasLoaded()
	{
		instance = this;
	}

	void LateUpdate()
	{
		if (shake > 0)
		{
			shake = Mathf.Min (shake, maxShake);

			// Reseeds the RNG from the tick count each frame, which also affects every other
			// UnityEngine.Random user.
			UnityEngine.Random.InitState(System.Environment.TickCount);

			shakeVector = UnityEngine.Random.insideUnitCircle;
			shakeVector.Normalize ();
			shakeVector *= shake;
			// The decay uses unscaled time, so shake fades at 6 units per second even while the
			// game is paused. Shake is capped at 2.
			shake = Mathf.Max (0f, shake - shakeDecay * Time.unscaledDeltaTime);
		}
	}

	public void Shake(float amount)
	{
		if (!shakeEnabled)
		{
			return;
		}
		// Shake is halved with four active players and reduced to three quarters with three.
		if (GameManager.instance.activePlayers.Count == 4)
		{
			amount *= 0.5f;
		}
		else if (GameManager.instance.activePlayers.Count == 3)
		{
			amount *= 0.75f;
		}
		shake += amount;
	}

	public Vector2 GetShakeVector()
	{
		if (shake == 0)
		{
			return Vector2.zero;
		}

		// A shake of 2 with a horizontal size of 28 gives an offset of length 2.
		return shakeVector * shakeMultiplier * (fit == null ? 1f : fit.horizontalSize);
	}
}
