using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PopUpMenu : BasicMenu {

    public bool enabled;
    public string url;
    public Vector3 hiddenPos;
    public Vector3 activePos;

    public static PopUpMenu instance;

    public int gamesTillPrompt;
    public int maxPrompts;
    public TextMeshProUGUI headerText, bodyText, okText, noText;
    public string[] headerStrings, bodyStrings, okStrings, noStrings;
    public float time;

    /// <summary>
    /// The last instance to wake becomes the shared static instance.
    /// </summary>
    void Awake() {
        instance = this;
    }

    /// <summary>
    /// Shown only while enabled on its screen; Dismiss hides it for good.
    /// </summary>
    public override void UpdateActive() {
        active = enabled && MainMenuManager.currentScreen == activeScreen;
    }

    public void Dismiss() {
        enabled = false;
        active = false;
        transform.localPosition = hiddenPos;
    }
}
