/*
 * Pulses the selection highlight: Click sets it to clickSize times its rest scale, and Update
 * eases back at rate 10 per second.
 */
using UnityEngine;

public class Selector : MonoBehaviour {

    Vector2 size;
    public float clickSize;
    public float selectionSize = 1f;
    RectTransform rt;

    void Start() {
        // The rest scale is taken at Start. Assigning a Vector2 to localScale sets z to 0.
        size = transform.localScale;
    }

    void Update() {
        transform.localScale = Vector2.Lerp(transform.localScale, size * selectionSize, 10f * Time.unscaledDeltaTime);
    }

    public void Click() {
        transform.localScale = new Vector2(size.x * clickSize * selectionSize, size.y * clickSize * selectionSize);
    }
    
}
