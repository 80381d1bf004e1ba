/*
 * Input-field option that focuses its InputField whenever it is selected. Activation does nothing,
 * and the base Awake and Update are replaced.
 */
using UnityEngine;
using UnityEngine.UI;

public class Password : MenuOption {

    InputField input;

    protected override void Awake() {
        input = GetComponent<InputField>();
    }

    public override void Activate() {
    }

    protected override void Update() {
        if (selected && input && !input.isFocused) {
            input.Select();
        }
    }
}
