/*
 * Menu option that opens the main menu's extras screen when activated.
 */
using UnityEngine;

public class ExtrasOption : MenuOption {

	public override void Activate () {
        MainMenuManager.instance.GoToScreen(MainMenuManager.Screens.extras);
	}
}
