/*
 * Menu entry that, when activated, switches the assigned pause menu to its options menu.
 */
using UnityEngine;

public class OptionsOption : MenuOption {
    public PauseMenu pauseMenu;

    public override void Activate() {
        pauseMenu.SwitchToOptionsMenu();
    }
}
