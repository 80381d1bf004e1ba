/*
 * Keeps a flag for whether this object's 2D collider touches any layer in mask, refreshed only
 * when UpdateGrounded runs.
 */
using UnityEngine;

public class TopDetector : MonoBehaviour {

	[HideInInspector]
	public bool touching = false;
	private Collider2D trigger;

	public LayerMask mask;

	void Start () {
		trigger = GetComponent<Collider2D>();
	}
	
	// Update is called once per frame
	void Update () {

	}

	void UpdateGrounded(){
		touching = trigger.IsTouchingLayers(mask);
	}
}
