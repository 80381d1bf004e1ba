using UnityEngine;

public class FollowCamera : MonoBehaviour {

	// Update is called once per frame
	void Update () {
        // Copies only the camera's height and keeps this object's own x and z.
        transform.position = new Vector3(transform.position.x, CameraController.GetCamera().transform.position.y, transform.position.z);
    }
}
