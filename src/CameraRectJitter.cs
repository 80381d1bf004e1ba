/*
 * Glitch effect that briefly moves the camera's viewport rect to random origins. On every
 * explosion it does this twice for 0.04 seconds each, and when randomJitters is set it repeats
 * every few seconds for as long as it runs. Each burst ends by returning to origin zero with the
 * starting size.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraRectJitter : ExplosionInfluencedBehaviour
{
	private Camera cam;

	private Vector2 rectJitter;

	private Vector2 initRect;

	public bool randomJitters;

	void Start()
	{
		// Seeds Unity's shared random state from the system tick count.
		Random.InitState(System.Environment.TickCount);

		cam = GetComponent<Camera>();

		if(randomJitters)
		{
			StartCoroutine(jitter());
		}

		initRect = cam.rect.size;
	}

	public override void Explode()
	{
		StartCoroutine(explodeJitter());
	}

	IEnumerator explodeJitter()
	{
		System.Random r = new System.Random();

		// Each origin component is drawn from -1 to just under 1, so the view can slide by up to
		// its full size past any edge.
		rectJitter = new Vector2((float)(r.NextDouble()) * 2f - 1f, (float)(r.NextDouble()) * 2f - 1f);
		cam.rect = new Rect(rectJitter.x, rectJitter.y, initRect.x, initRect.y);
		yield return new WaitForSeconds(0.04f);
		rectJitter = new Vector2((float)(r.NextDouble()) * 2f - 1f, (float)(r.NextDouble()) * 2f - 1f);
		cam.rect = new Rect(rectJitter.x, rectJitter.y, initRect.x, initRect.y);
		yield return new WaitForSeconds(0.04f);
		cam.rect = new Rect(0f, 0f, initRect.x, initRect.y);
	}

	IEnumerator jitter()
	{
		System.Random r = new System.Random();
		while(true)
		{
			// Waits a whole number of seconds from 3 to 8, because the upper bound is exclusive.
			yield return new WaitForSeconds(r.Next(3, 9));
			rectJitter = new Vector2((float)(r.NextDouble()) * 2f - 1f, (float)(r.NextDouble()) * 2f - 1f);
			cam.rect = new Rect(rectJitter.x, rectJitter.y, 1f, 1f);
			yield return new WaitForSeconds(0.04f);
			rectJitter = new Vector2((float)(r.NextDouble()) * 2f - 1f, (float)(r.NextDouble()) * 2f - 1f);
			cam.rect = new Rect(rectJitter.x, rectJitter.y, initRect.x, initRect.y);
			yield return new WaitForSeconds(0.04f);
			cam.rect = new Rect(0f, 0f, initRect.x, initRect.y);
		}
	}
}
