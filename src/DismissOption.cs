/*
 * Hides the linked pop-up after 0.2 seconds. Invoke looks the method up by its name string.
 */
using UnityEngine;

public class DismissOption : MenuOption {
    public PopUpMenu menu;

    public override void Activate() {
        menu.Invoke("Dismiss", 0.2f);
    }
}
