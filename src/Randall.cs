/*
 * Squanch swaps the assigned renderer's sprite for the configured one.
 */
using UnityEngine;

public class Randall : MonoBehaviour
{
	public SpriteRenderer sr;

	public Sprite sprite;

	public void Squanch()
	{
		sr.sprite = sprite;
	}
}
