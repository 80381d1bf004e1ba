using UnityEngine;

public class ControlBindingManager : MonoBehaviour {

    public static ControlBindingManager instance;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	    // Re-claimed every frame, so the most recently updated instance wins.
	    if(instance != this)
        {
            instance = this;
        }
	}
}
