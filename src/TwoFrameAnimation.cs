/*
 * Swaps the sprite between the one set at start and frame2, showing each for time seconds and
 * beginning with the original.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class TwoFrameAnimation : MonoBehaviour {
	
	private SpriteRenderer spriteRenderer;
	public float time;
	private Sprite frame1;
	public Sprite frame2;

	void Start(){
		spriteRenderer = GetComponent<SpriteRenderer>();
		frame1 = spriteRenderer.sprite;
		StartCoroutine(Anim());
	}

	System.Collections.IEnumerator Anim(){
		while(true){
			yield return new WaitForSeconds(time);
			spriteRenderer.sprite = frame2;
			yield return new WaitForSeconds(time);
			spriteRenderer.sprite = frame1;
		}
	}
}
