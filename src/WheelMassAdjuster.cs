/*
 * Tracks whether a wheel trigger overlaps terrain. FixedUpdate clears the flag each physics step,
 * and OnTriggerStay2D sets it again for any collider on a terrain layer.
 */
using UnityEngine;

public class WheelMassAdjuster : MonoBehaviour
{
    public Player player;
    [HideInInspector]
    public bool touchingTerrain;
    public float groundMass, airMass,tankGroundMass,tankAirMass;
    // Use this for initialization
    void Start()
    {

    }

    void FixedUpdate()
    {
        touchingTerrain = false;
    }
    void Update()
    {
        float target = touchingTerrain? groundMass:airMass;
    }
    void OnTriggerStay2D(Collider2D coll)
    {
        // OR-ing the collider's layer bit leaves the mask unchanged only when that bit is already
        // set. Example: mask 0b1000 and layer 3 match.
        if ((int)player.terrainLayer == ((int)player.terrainLayer | (1 << coll.gameObject.layer)))
            touchingTerrain = true;
    }
}
