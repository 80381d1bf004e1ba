using UnityEngine;

public class DestroyOnLoad : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Removes itself on the first frame, so the object never lasts into play.
		Destroy(gameObject);
	}
}
