/*
 * Menu option holding a pop-up menu reference; activation does nothing.
 */
using UnityEngine;

public class SteamOption : MenuOption {

    public PopUpMenu menu;
    public override void Activate() {
    }
}
