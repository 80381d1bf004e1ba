/*
 * Drives the track speed and sprocket rotation from the conveyor's force each frame. When
 * checkIsOnScreen is set, the tracks are switched off unless a sprocket renderer is visible.
 */
using UnityEngine;

public class ConveyorBelt : MonoBehaviour
{
    public PhysicsObject conveyor;

    public MegaTracks tracks;
    Rotate[] sprockets;
    SpriteRenderer[] renderers;

    public float speedMultiplier = .067f;
    public float sprocketSpeedMultiplier = 2.26f;
    public bool checkIsOnScreen;

    // Use this for initialization
    void Start ()
    {
        sprockets = GetComponentsInChildren<Rotate>();
        if (checkIsOnScreen)
        {
            // Renderers are only gathered when the visibility check is on, so CheckIsOnScreen
            // returns false if it is off.
            renderers = new SpriteRenderer[sprockets.Length];

            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i] = sprockets[i].GetComponent<SpriteRenderer>();
            }
        }
        if(conveyor == null)
        {
            // Falls back to a PhysicsObject on a parent when none is assigned.
            conveyor = GetComponentInParent<PhysicsObject>();
        }
	}
	
	// Update is called once per frame
	void Update ()
    {
        if(!checkIsOnScreen || CheckIsOnScreen())
        {
            tracks.gameObject.SetActive(true);

            // A force of 30 gives a track speed of 2.01 and a sprocket rotation of 67.8.
            tracks.speed = conveyor.conveyorForce * speedMultiplier;

            for (int i = 0; i < sprockets.Length; i++)
            {
                sprockets[i].rotation = new Vector3(0, 0, conveyor.conveyorForce * sprocketSpeedMultiplier);
            }
        }
        else
        {
            tracks.gameObject.SetActive(false);
        }

    }

    public bool CheckIsOnScreen()
    {
        if (renderers != null)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i].isVisible)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
