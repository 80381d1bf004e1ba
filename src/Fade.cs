using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Dims the screen only while a caller sets active every frame.
/// </summary>
public class Fade : MonoBehaviour {

    public Color color;

    [HideInInspector]
    public bool active;

    private Image img;
	// Use this for initialization
	void Start () {
        img = GetComponent<Image>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
    private void LateUpdate()
    {
        // Approaches the colour at a rate of 12 per second of unscaled time, so it still fades
        // when the game is paused.
        img.color = Color.Lerp(img.color, active ? color : Color.clear, 12 * Time.unscaledDeltaTime);
        // Reset each frame, so the dim fades out once callers stop setting it.
        active = false;
    }
}
