using UnityEngine;
using TMPro;

/// <summary>
/// "+1" or "-1" in the player's colour beside the deathmatch clock when a kill is added or taken
/// back; it floats up, fades out and removes itself.
/// </summary>
public class TimerPlusMinus : MonoBehaviour {

    public TextMeshProUGUI text;
    public Vector3 startOffset = new Vector3(0, -40, 0);
    public float riseSpeed = 40;
    public float lifetime = 1;

    float timer;
    Color color;

    public void Initialize(PlayerData d, int delta) {
        if (!text) {
            text = GetComponentInChildren<TextMeshProUGUI>();
        }
        transform.localPosition = startOffset;
        transform.localScale = Vector3.one;
        color = d.GetColor();
        text.text = (delta > 0 ? "+" : string.Empty) + delta;
        text.color = color;
        timer = lifetime;
    }

    // Unscaled time, so it still clears while the game is paused or in slow motion.
    void Update() {
        timer -= Time.unscaledDeltaTime;
        transform.localPosition += Vector3.up * riseSpeed * Time.unscaledDeltaTime;
        if (text) {
            text.color = new Color(color.r, color.g, color.b, Mathf.Clamp01(timer / lifetime));
        }
        if (timer <= 0) {
            Destroy(gameObject);
        }
    }
}
