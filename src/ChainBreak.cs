/*
 * Breaks a chain at this link for a given player number. It disables the link's hinge and swaps in
 * the broken sprite. It then has the parent ChainLength lighten the links and hand over the ball,
 * spawns a spark, and plays the balloon or wrecking-ball release sound.
 */
using UnityEngine;

public class ChainBreak : MonoBehaviour {

	[HideInInspector]
	public HingeJoint2D hinge;
	SpriteRenderer SR;
	public Sprite sprite;


	// Use this for initialization
	void Start () {
		SR = GetComponent<SpriteRenderer>();
		hinge = GetComponent<HingeJoint2D>();	
	}

	public void Break(int player)
	{
		Debug.Log("Player: " + player);
		hinge.enabled = false;
		if (SR != null)
		{
			SR.sprite = sprite;
		}

		// The link must sit directly under an object that has a ChainLength, or this line fails.
		ChainLength chainLength = transform.parent.GetComponent<ChainLength>();
		chainLength.Break(player);
		ParticleManager.instance.spawnBumpSpark(transform.position, 100f);

		if (chainLength.weatherBall != null)
		{
			FMODUnity.RuntimeManager.PlayOneShot("event:/Balloon_Release", MusicManager.instance.normalizeSoundPosition(transform.position));
		}
		else
		{
			FMODUnity.RuntimeManager.PlayOneShot("event:/WreckingBall_Release", MusicManager.instance.normalizeSoundPosition(transform.position));
		}
	}
	
}
