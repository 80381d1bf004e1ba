/*
 * Runs a timed drop cycle: a Player-tagged object in the trigger starts a coroutine that waits,
 * turns off the collider and renderer, waits again, then restores both.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(Collider2D))]
public class Trapdoor : MonoBehaviour {
	public float timeToDrop;
	public float timeToReset;

	private bool dropping;
	private Collider2D collider;
	private new Renderer renderer;
	// Use this for initialization
	void Start () {
		collider = GetComponent<Collider2D>();
		renderer = GetComponent<Renderer>();
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	private void OnTriggerStay2D(Collider2D coll)
	{
		// Stay fires every physics step, so the dropping flag keeps a single cycle running.
		if(coll.gameObject.tag == "Player" && !dropping)
		{
			Debug.Log("player detected");
			StartCoroutine(Drop());
		}
	}

	IEnumerator Drop()
	{
		if(dropping)
			yield break;

		// Stays true through both waits, so a new cycle starts only after reset.
		dropping = true;
		yield return new WaitForSeconds(timeToDrop);
		SetActive(false);

		yield return new WaitForSeconds(timeToReset);
		SetActive(true);
		dropping = false;
	}

	void SetActive(bool b)
	{
		collider.enabled = b;
		renderer.enabled = b;
	}
}
