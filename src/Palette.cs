/*
 * Asset holding three colours, top, mid and base, which default to white, mid grey and black.
 * CreateAssetMenu lets it be created from the editor's Create menu.
 */
using UnityEngine;

[CreateAssetMenu()]
public class Palette : ScriptableObject {
    public Color topColor = new Color(1f, 1f, 1f, 1f);
    public Color midColor = new Color(0.5f, 0.5f, 0.5f, 1f);
    public Color baseColor = new Color(0f, 0f, 0f, 1f);
}
