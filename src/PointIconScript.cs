/*
 * Eases an icon from its start color and scale toward its end values on unscaled time.
 */
using UnityEngine;
using UnityEngine.UI;

public class PointIconScript : MonoBehaviour {

    public Color startColor;
    public Color endColor;
    public float startScale, endScale;
    public float scaleLerp, colorLerp;

    Image img;
    Vector3 endScaleVector;

    void Start() {
        img = GetComponent<Image>();
        // Scale is set only on x and y; z stays 1.
        endScaleVector = new Vector3(endScale, endScale, 1);
        transform.localScale = new Vector3(startScale, startScale, 1);
        img.color = startColor;
    }

    void Update() {
        // Each frame covers rate × deltaTime of the remaining gap. For example, colorLerp 5 at
        // 0.02 s closes 10% per frame and never quite arrives.
        img.color = Color.Lerp(img.color, endColor, colorLerp * Time.unscaledDeltaTime);
        transform.localScale = Vector3.Lerp(transform.localScale, endScaleVector, scaleLerp * Time.unscaledDeltaTime);
    }
}
