/*
 * Fades a sprite's glow in while the lobby is ready or the player is in the gold room, and fades
 * it out otherwise, using blitzColor instead of color during a deathmatch.
 */
using UnityEngine;

public class DialGlow : MonoBehaviour {
    public Color color;
    public Color blitzColor;
    SpriteRenderer sr;
    public float lerpSpeed = 1;
    public float pulseSpeed = 1;
    // Use this for initialization
    void Start() {
        sr = GetComponent<SpriteRenderer>();
        // Starts fully transparent so the glow fades in from nothing.
        sr.color = new Color(color.r, color.g, color.b, 0);
    }

    // Update is called once per frame
    void Update() {
        if (LobbyManager.instance.Ready() || NetworkManager.inGoldRoom){
            if (ModManager.DeathmatchActive()) {
                // The sine, mapped to 0..1, picks a pulse point between the color and a copy at
                // 86%. Unscaled time keeps it running while the game is paused.
                sr.color = Color.Lerp(sr.color, Color.Lerp(blitzColor, blitzColor * 0.86f, Mathf.Sin(Time.unscaledTime * pulseSpeed) / 2 + 0.5f), Time.unscaledDeltaTime * lerpSpeed);
            } else {
                sr.color = Color.Lerp(sr.color, Color.Lerp(color, color * 0.86f, Mathf.Sin(Time.unscaledTime * pulseSpeed) / 2 + 0.5f), Time.unscaledDeltaTime * lerpSpeed);
            }
            
        }else {
            if (ModManager.DeathmatchActive()) {
                sr.color = Color.Lerp(sr.color, new Color(blitzColor.r, blitzColor.g, blitzColor.b, 0), Time.unscaledDeltaTime * lerpSpeed);
            } else {
                sr.color = Color.Lerp(sr.color, new Color(color.r, color.g, color.b, 0), Time.unscaledDeltaTime * lerpSpeed);
            }
            
        }
        
    }
}
