/*
 * Flips an on/off flag when activated, and each frame shows defaultText followed by ENABLED or
 * DISABLED.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FoliageOption : MenuOption {

    public TextMeshProUGUI text;
    public string defaultText;
    bool active;

    void Update() {
        text.text = defaultText + (!active ? "DISABLED" : "ENABLED");
    }

    public override void Activate() {
        active = !active;
    }
}
