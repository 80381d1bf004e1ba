using UnityEngine;

public class GravityChanger : MonoBehaviour {

    /// <summary>
    /// Applied each frame while the zone is active, overwriting the player's gravity.
    /// </summary>
    public Vector2 direction;                       // Direction to rotate gravity to
    GameObject player;                              // Player game object
    Player playerScript;                            // Player script
    bool active;                                    // determines if applied constantly or only when entering the zone

	// Use this for initialization
	void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {

        if (active)
        {
            // Only the most recently entered player is affected, and it keeps being set until that
            // player leaves.
            playerScript.gravityDirection = direction;
        }

    }

    private void LateUpdate()
    {
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        Debug.Log("boop");
        if (other.gameObject.tag == "Player")
        {
            playerScript = other.gameObject.GetComponent<Player>();
            active = true;
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.tag == "Player")
        {
            playerScript = other.gameObject.GetComponent<Player>();
            // Any player leaving turns the zone off, even if another player is still inside.
            active = false;
        }
    }

}
