using UnityEngine;

/// <summary>
/// The screen calibration overlay. While its object is active, menus and the pause menu take no
/// input.
/// </summary>
public class ScreenCalibration : MonoBehaviour
{
    public static ScreenCalibration instance;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
