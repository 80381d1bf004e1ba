/*
 * Matches this GUI camera's orthographic size to the gameplay camera every frame, also in edit
 * mode, and falls back to 14 when no camera is found.
 */
using UnityEngine;
[ExecuteInEditMode]
public class GUICameraScript : MonoBehaviour
{
    public static GUICameraScript instance;
    [HideInInspector]
    public Camera cam;
    public bool updateSize = true;
    // Use this for initialization
    void Awake()
    {
        instance = this;
        cam = GetComponent<Camera>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!cam)
            cam = GetComponent<Camera>();
        if (updateSize)
        {
            cam.orthographicSize = CameraController.GetCamera() == null ?14: CameraController.GetCamera().orthographicSize;
        }
    }
}
