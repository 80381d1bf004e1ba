/*
 * Draws the smoothed frame time and frame rate in the top-left corner.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour {
    float deltaTime = 0.0f;
    void Update() {
        // Moves 10% toward each new frame time, an exponential average that damps spikes.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
    }
    void OnGUI() {
        int w = Screen.width, h = Screen.height;

        GUIStyle style = new GUIStyle();

        Rect rect = new Rect(0, 0, w, h * 2 / 100);
        style.alignment = TextAnchor.UpperLeft;
        // The font size is 2% of screen height, which is 21 pixels at 1080.
        style.fontSize = h * 2 / 100;
        style.normal.textColor = new Color(0, 0, 0.5f, 1);
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
        GUI.Label(rect, text, style);
    }
}
