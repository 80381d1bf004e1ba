using UnityEngine;

//stores the helper data the bots needs, like: probably map boundaries and blast plane info.
public class BotHelper : MonoBehaviour
{
	[HideInInspector] public bool levelHasBlastZone;
	[HideInInspector] public LightningBall[] levelLightningBalls;

	void OnEnable()
	{
		EventManager.OnRoundStarted += OnRoundStarted;
	}
	void OnDisable()
	{
		EventManager.OnRoundStarted -= OnRoundStarted;
	}

	public void OnRoundStarted()
	{
		// Recomputed each round because the level may change between rounds.
		levelHasBlastZone = (FindObjectOfType<BlastZone> () != null);
		levelLightningBalls = FindObjectsOfType<LightningBall> ();
	}
}
