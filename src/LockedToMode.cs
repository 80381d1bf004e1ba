/*
 * Shows or hides a mutator option depending on the current game mode and mods. Each frame Update
 * picks a direction, sets the child MutatorOption's locked and hidden flags, and eases the panel's
 * width and alpha toward open or closed. Without invert, activeMode and every mod in activeMods
 * must match; with invert the option opens only when neither the mode nor any listed mod is
 * active.
 */
using UnityEngine;
using UnityEngine.UI;

public class LockedToMode : MonoBehaviour {

    RectTransform rect;
    Image image;
    public Image circleImage;

    Color initColor;
    Color transparentColor;
    MutatorOption mutator;

    public ModManager.GameMode activeMode;
    public ModManager.Mod[] activeMods;

    public bool invert = false;

    void Start() {
        rect = GetComponent<RectTransform>();
        mutator = GetComponentInChildren<MutatorOption>();

        image = GetComponent<Image>();
        initColor = image.color;
        transparentColor = image.color - new Color(0, 0, 0, 1);
    }

    void Update() {
        if ( invert ? !AnyModsActive() : ModsActive()) {
            mutator.locked = false;
            mutator.hidden = false;
            rect.sizeDelta = new Vector2(Mathf.Lerp(rect.sizeDelta.x, 100, Time.unscaledDeltaTime * 10), 100);
            // Vector3.Lerp clamps a factor of 3 to 1, so the scale jumps to its target in one
            // frame rather than easing.
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, 3);
            image.color = Color.Lerp(image.color, initColor, Time.unscaledDeltaTime * 10);
        }
        else {
            mutator.hidden = true;
            mutator.locked = true;
            rect.sizeDelta = new Vector2(Mathf.Lerp(rect.sizeDelta.x, 0, Time.unscaledDeltaTime * 10), 100);
            image.color = Color.Lerp(image.color, transparentColor, Time.unscaledDeltaTime * 10);
            transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(0, 1, 0), 3);
        }

        if (circleImage) {
            circleImage.enabled = !mutator.locked;
        }
    }

    bool ModsActive() {
        if (ModManager.GetCurrentMode() != activeMode)
            return false;

        foreach (ModManager.Mod mod in activeMods) {
            if (!ModManager.ModActive(mod))
                return false;
        }
        return true;
    }

    bool AnyModsActive() {
        if (ModManager.GetCurrentMode() == activeMode)
            return true;

        foreach (ModManager.Mod mod in activeMods) {
            if (ModManager.ModActive(mod))
                return true;
        }
        return false;
    }
}
