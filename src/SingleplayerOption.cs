/*
 * Menu option that opens the target-breaking screen directly when a username is saved or a valid
 * Steam client is running. Otherwise it opens the username screen and sets it to continue to the
 * target-breaking screen afterwards.
 */
using Facepunch.Steamworks;

public class SingleplayerOption : MenuOption
{
    public override void Activate()
    {
        if (SaveData.GetBool("enteredUsername") || (SteamManager.steamActive && ((BaseSteamworks)Client.Instance).IsValid))
        {
            MainMenuManager.instance.GoToScreen(MainMenuManager.Screens.breakTheTargets);
            return;
        }
        FirstTimeUsernameMenu.nextScreen = MainMenuManager.Screens.breakTheTargets;
        MainMenuManager.instance.GoToScreen(MainMenuManager.Screens.usernameMenu);
    }
}
