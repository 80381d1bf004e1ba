/*
 * Room-code field that takes keyboard focus while it is selected and its menu is active, and
 * releases focus otherwise. It copies the field's contents into text every frame.
 */
using TMPro;
using UnityEngine;

public class RoomCode : MenuOption {

    [HideInInspector]
    public TMP_InputField input;

    [HideInInspector]
    public string text;

    public BasicMenu menu;

    protected override void Awake() {
        input = GetComponent<TMP_InputField>();
    }

    public override void Activate() {
        
    }

    protected override void Update() {
        if (selected && input && menu.active) {
            if (!input.isFocused) {
                input.ActivateInputField();
                input.Select();
                Debug.Log("Select: " + gameObject.name);
            }
        } else if (input.isFocused) {
            input.DeactivateInputField();
            Debug.Log("Deselect: " + gameObject.name);
        }

        if (input) {
            text = input.text;
        }
    }
}
