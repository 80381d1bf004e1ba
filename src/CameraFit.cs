using UnityEngine;

/// <summary>
/// Fits an orthographic camera by width: horizontalSize is half the visible width in world units,
/// and the camera's orthographicSize follows it through the aspect ratio, so every screen shape
/// shows the same width of the level.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraFit : MonoBehaviour
{
    [SerializeField]
    float size;

    Camera cam;
    float lastAspect;

    public float horizontalSize
    {
        get
        {
            // Left at 0 in the scene, the width is taken from the camera as it stands.
            if (size <= 0 && Cam() != null)
            {
                size = cam.orthographicSize * cam.aspect;
            }
            return size;
        }
        set
        {
            size = value;
            Fit();
        }
    }

    Camera Cam()
    {
        if (cam == null)
        {
            cam = GetComponent<Camera>();
        }
        return cam;
    }

    void Awake()
    {
        Fit();
    }

    void Update()
    {
        // A window resize changes the aspect, so the height is worked out again.
        if (Cam() != null && cam.aspect != lastAspect)
        {
            Fit();
        }
    }

    void Fit()
    {
        if (Cam() == null || horizontalSize <= 0 || cam.aspect <= 0)
        {
            return;
        }
        lastAspect = cam.aspect;
        cam.orthographicSize = size / cam.aspect;
    }
}
