/*
 * Builds and breaks a hanging chain. In the editor, Rebuild removes the old links and clones
 * firstChain into an even number of links. Each clone's joint is hooked to the body before it.
 * When length is over 1, the far end becomes a red link carrying ChainBreak. A weather-ball
 * variant passes link transforms to its line renderer instead of alternating sprites. At runtime,
 * Start adjusts the bodies, and Break lightens the links and gives the ball to the player who
 * broke it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]

public class ChainLength : MonoBehaviour {

	public int length;
	public Rigidbody2D ball;
	public UnityJellySprite jelly;
	private Rigidbody2D lastLink;
	public GameObject firstChain;
	public Sprite chain1;
	public Sprite chain2;
	/// <summary>
	/// Spacing in world units between cloned links along firstChain's up axis.
	/// </summary>
	private float distance = 1.25f;
	public Color redLink;
	public Transform breakPoint;
	[HideInInspector]
	public WeatherBallLineRender weatherBall;
	/// <summary>
	/// Mass given to every non-ball body after a break.
	/// </summary>
	private float brokenChainMass = 0.1f;

	// Use this for initialization
	void Start () {
		if (ball != null)
		{
			//Randomly rotate the ball
			ball.transform.Rotate(0,0,20 * (Random.value-.5f));
		}
		else
		{
			// With no ball, every body in the chain gets a zero centre of mass and an inertia of
			// 1.
			Rigidbody2D[] colliders = GetComponentsInChildren<Rigidbody2D>();
			foreach(Rigidbody2D r in colliders)
			{
				r.centerOfMass = Vector2.zero;
				r.inertia = 1;
			}
		}
		weatherBall = GetComponent<WeatherBallLineRender>();
		if (weatherBall == null)
		{
			// For non-weather chains, the first link keeps the connected anchor set on its joint
			// rather than having it recomputed.
			firstChain.transform.GetComponent<AnchoredJoint2D>().autoConfigureConnectedAnchor = false;
		}

	}

	public void Break(int player)
	{
		//set the chains to small so they don't pull the player back
		Rigidbody2D[] cols =  GetComponentsInChildren<Rigidbody2D>();
		foreach(Rigidbody2D col in cols)
		{
			// The ball keeps its own mass; only the links are lightened.
			if (!col.Equals(ball))
			{
				col.mass = brokenChainMass;
			}
		}

		if (ball != null)
		{
			ball.GetComponent<PhysicsObject>().SetOwnership(player, true);
		}
	}

	public void Jelly(JellySprite.ReferencePoint m_CenterPoint)
	{
		// Attaches the first link to the jelly's central body at a fixed anchor of (0, -3.5) and
		// removes all constraints from that body.
		var hinge = firstChain.GetComponent<AnchoredJoint2D>();
		hinge.connectedBody = jelly.CentralPoint.Body2D;
		hinge.autoConfigureConnectedAnchor = false;
		hinge.connectedAnchor = new Vector2(0, -3.5f);
		jelly.CentralPoint.Body2D.constraints = RigidbodyConstraints2D.None;
	}

	/// <summary>
	/// Does anything only for an active object outside play mode. A positive length rebuilds, zero
	/// removes the links, and a negative length changes nothing.
	/// </summary>
	public void Rebuild () {
		weatherBall = GetComponent<WeatherBallLineRender>();
		//Get rid of chains if necessary and create new chains if necessary
		if (gameObject.activeSelf && !Application.isPlaying)
		{
			if (length > 0)
			{
				if (breakPoint != null) {
					breakPoint.gameObject.SetActive(true);
				}
				//Set the first one
				lastLink = firstChain.GetComponent<Rigidbody2D>();

				//Destory previous children
				AnchoredJoint2D[] joints = transform.GetComponentsInChildren<AnchoredJoint2D>();
				for (int i = 0; i < joints.Length; i++)
				{
					// Any joint connected to the ball is kept, so the link attached to the ball
					// survives the cleanup.
					if (joints[i].connectedBody != ball)
					{
						// Removal is queued through the coroutine below, which destroys the object
						// after one frame.
						StartCoroutine(Destroy(joints[i].gameObject));
					}
				}


				// Rounds length up to an even count: length 3 gives total 4, and length 4 also
				// gives 4. The loop below then adds total-1 clones, so with firstChain the chain
				// has total links.
				int total = Mathf.Max((2*((length+1)/2)));
				//Display the Weather Ball which is controlled by the weather UVAnimation2D and the WeatherBallLinerRenderer

				if (weatherBall) {
					weatherBall.lr.enabled = true;
					// Holds one slot for each clone except the last, plus a final slot for
					// firstChain.
					weatherBall.chain = new Transform[total - 1];
				}

				for (int i = 1; i < total; i++)
				{
					//instantiate each new link
					GameObject n = null;
					if (ball != null)
					{
						// Clone i sits i*distance along firstChain's up axis, measured from the
						// ball if there is one, else from firstChain. It is pushed 1 unit back in
						// z; for example, i=2 gives 2.5 units.
						n = GameObject.Instantiate(firstChain, ball.transform.position + firstChain.transform.up * i * distance + new Vector3(0,0,1), firstChain.transform.rotation) as GameObject;
					}
					else
					{
						n = GameObject.Instantiate(firstChain, firstChain.transform.position + firstChain.transform.up * i * distance + new Vector3(0,0,1), firstChain.transform.rotation) as GameObject;
					}
					AnchoredJoint2D aj = n.GetComponent<AnchoredJoint2D>();
					aj.connectedBody = lastLink;
					lastLink = n.GetComponent<Rigidbody2D>();
					n.transform.parent = this.transform;


					//Set the chain artsy parts
					if (!weatherBall) {
						
						// Odd links use chain1 at sorting order -2 and even links use chain2 at
						// -1, so neighbouring links alternate.
						if (i % 2 != 0)
						{
							n.GetComponent<SpriteRenderer>().sprite = chain1;
							n.GetComponent<SpriteRenderer>().sortingOrder = -2;
						}
						else 
						{
							n.GetComponent<SpriteRenderer>().sprite = chain2;
							n.GetComponent<SpriteRenderer>().sortingOrder = -1;
						}
					} else {
						// Fills the array in reverse. With total 4, i=1 goes to index 1, i=2 to
						// index 0, and i=3 gives -1 and is left out.
						if (total - i-2 < weatherBall.chain.Length && total - i-2 >= 0) {
							weatherBall.chain[total - i-2] = n.transform;
						}
					}


					n.gameObject.name = "Chain" + i;
				} 

				// if not a regular one link chain, make chain a breakable breaky area (:
				if (length > 1)
				{
					// lastLink now holds the furthest clone. It becomes the dynamic, visible red
					// link with ChainBreak, nudged down half a unit.
					lastLink.bodyType = RigidbodyType2D.Dynamic;
					lastLink.GetComponent<SpriteRenderer>().enabled = true;
					lastLink.GetComponent<SpriteRenderer>().sprite = chain1;
					lastLink.GetComponent<SpriteRenderer>().color = redLink;
					lastLink.gameObject.AddComponent<ChainBreak>();
					lastLink.transform.localPosition -= new Vector3(0, 0.5f, 0);
				}


				if (weatherBall) {
					// firstChain takes the last slot; the renderer is then started and updated
					// right away so the editor shows the line.
					weatherBall.chain[weatherBall.chain.Length - 1] = firstChain.transform;
					weatherBall.Start();
					weatherBall.Update();
				}
				if (breakPoint != null)
				{
					breakPoint.position = lastLink.transform.position;
				}
			}
			else if (length == 0)
			{
				if (weatherBall) {
					weatherBall.lr.enabled = false;
				}
				if (breakPoint != null) {
					breakPoint.gameObject.SetActive(false);
				}
				AnchoredJoint2D[] joints = transform.GetComponentsInChildren<AnchoredJoint2D>();
				for (int i = 0; i < joints.Length; i++)
				{
					if (joints[i].connectedBody != ball)
					{
						StartCoroutine(Destroy(joints[i].gameObject));
					}
				}
			}


		}
	}

	/// <summary>
	/// Waits one frame, then destroys the object with DestroyImmediate.
	/// </summary>
	IEnumerator Destroy(GameObject go)
	{
		yield return null;

		DestroyImmediate(go);
	}

	//Spheres where Chains would go
	void OnDrawGizmos()
	{
		if (!Application.isPlaying)
		{
			Gizmos.color = Color.red;
			// Uses the same even rounding as Rebuild, with a floor of 1, so the spheres mark where
			// the clones will be placed.
			int total = Mathf.Max((2*((length+1)/2)), 1);
			for (int i = 1; i < total; i++)
			{
				if (ball != null)
				{
					Gizmos.DrawSphere(ball.transform.position + firstChain.transform.up * i * distance + new Vector3(0,0,1), .3f);
				}
				else if (jelly != null)
				{
					Gizmos.DrawSphere(jelly.transform.position + firstChain.transform.up * i * distance + new Vector3(0,0,1), .3f);
				}
				else
				{
					Gizmos.DrawSphere(firstChain.transform.position + firstChain.transform.up * i * distance + new Vector3(0,0,1), .3f);
				}
			}
		}
	}
}
