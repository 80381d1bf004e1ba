/*
 * Menu option whose activation does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetPasswordOption : MenuOption {

    public override void Activate() {
    }
}
