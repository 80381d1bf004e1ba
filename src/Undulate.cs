/*
 * Rocks the object about its z axis by up to intensity degrees either side of its starting angle,
 * on a sine wave whose phase advances at speed radians per second.
 */
using UnityEngine;

public class Undulate : MonoBehaviour {
    public float speed = 1.0f;

    public float intensity = 10.0f;

    [HideInInspector]
    public float offset;

    public Undulate parent;

    private Vector3 initRot;

    // Use this for initialization
    private void Awake () {
        initRot = transform.eulerAngles;
        offset = Random.value * Mathf.PI * 2.0f;
    }

	void Start () {
	    if(parent != null){
	    	// A child with a parent replaces its random phase with the parent's phase plus about
	    	// 0.52 radians, which keeps it at a fixed phase offset from the parent.
	    	offset = parent.offset +0.5235987756f;
	    }
	}

    // Update is called once per frame
    private void Update () {
        transform.eulerAngles = new Vector3(initRot.x,initRot.y,initRot.z + Mathf.Sin(Time.time *speed + offset) * intensity);
    }
}
