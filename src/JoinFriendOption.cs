/*
 * Opens the join-lobby screen, unless a level-up is in progress.
 */
using UnityEngine;

public class JoinFriendOption : MenuOption {
    public override void Activate() {
        if (!ExpMenu.LevellingUp)
            MainMenuManager.instance.GoToScreen(MainMenuManager.Screens.joinLobby);
    }
}
