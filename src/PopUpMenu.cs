/*
 * Pop-up panel kept in a static instance; Dismiss clears its flags and moves it to hiddenPos. The
 * prompt counts, URL and text arrays are Inspector data kept here.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PopUpMenu : BasicMenu {

    /// <summary>
    /// This field hides Behaviour.enabled, so setting it in Dismiss does not disable the component.
    /// </summary>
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

    void Awake() {
        instance = this;
    }

    public void Dismiss() {
        enabled = false;
        active = false;
        transform.localPosition = hiddenPos;
    }
}
