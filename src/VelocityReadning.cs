using UnityEngine;

public class VelocityReadning  : MonoBehaviour 
{
	public Vector2 vel;
	public float mag;
	
	private Rigidbody2D rigid;

	// Use this for initialization
	void Start ()
	{
		rigid = GetComponent <Rigidbody2D> ();
	}
	
	// Update is called once per frame
	void Update () 
	{
	    vel = rigid.velocity;
        // Speed is the velocity's length, so (3, 4) gives 5.
        mag = rigid.velocity.magnitude;
    }
}
