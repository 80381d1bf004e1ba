/*
 * Holds one grid row's options, collected from its children in Awake for OnlineModeMenu to
 * navigate.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionRow : MonoBehaviour {

    public string label;
    [HideInInspector]
    public MenuOption[] options;

    void Awake() {
        options = GetComponentsInChildren<MenuOption>();
    }
}
