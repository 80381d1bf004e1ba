/*
 * A trigger volume. While a collider tagged Player stays inside it, it writes the main
 * CameraController's single-player offset and per-axis position locks. The camera reads these only
 * when tracking one player, and they stay in force after the player leaves until another zone
 * overwrites them.
 */
using UnityEngine;

public class CameraZone : MonoBehaviour
{
    CameraController mainCam;
    public Vector3 offset,lockedPosition;
    public bool lockX,lockY,lockZ;
	// Use this for initialization
	void Awake ()
    {
        mainCam = CameraController.GetCamera().GetComponent<CameraController>();
	}

    void OnTriggerStay2D(Collider2D coll)
    {
        if (coll.CompareTag("Player"))
        {
            mainCam.singlePlayerOffset = offset;
            if (lockX)
                mainCam.overridePosition.x = lockedPosition.x;
            if (lockY)
                mainCam.overridePosition.y = lockedPosition.y;
            if (lockZ)
                mainCam.overridePosition.z = lockedPosition.z;
            // All three flags are assigned on every stay, so a zone with a lock off clears a lock
            // another zone left on.
            mainCam.overrideX = lockX;
            mainCam.overrideY = lockY;
            mainCam.overrideZ = lockZ;

        }
    }
    void OnDrawGizmos()
    {
        Gizmos.color = new Color(0, 1, 0, .3f);
        Gizmos.DrawCube(transform.position, transform.localScale);
    }
}
