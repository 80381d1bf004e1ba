/*
 * Hold button that opens the mutators screen while mods input is held and its manager is active.
 */
using UnityEngine;

public class ModButton : HoldButtonAnim {

    public override bool buttonHeld() {
        return UIControls.instance.ModsHeld() && manager.active;
    }

    public override void Confirm() {
        MainMenuManager.instance.GoToScreen(MainMenuManager.Screens.mutators);
    }

}
