using UnityEngine;
using TMPro;

/// <summary>
/// The label that pops out of a collected crate: the mod's icon and name in the collector's
/// colour. It drifts up and removes itself after its lifetime.
/// </summary>
public class ItemText : MonoBehaviour {

    public TextMeshPro text;
    public SpriteRenderer iconRenderer;
    public float riseSpeed = 1;
    public float lifetime = 1.5f;

    public void Initialize(Color c, Sprite icon, int nameIndex) {
        if (!text) {
            text = GetComponentInChildren<TextMeshPro>();
        }
        if (!iconRenderer) {
            iconRenderer = GetComponentInChildren<SpriteRenderer>();
        }
        if (text) {
            text.text = LocalizedText.GetText(nameIndex);
            text.color = c;
        }
        if (iconRenderer) {
            iconRenderer.sprite = icon;
        }
        Destroy(gameObject, lifetime);
    }

    void Update() {
        transform.position += Vector3.up * riseSpeed * Time.deltaTime;
    }
}
