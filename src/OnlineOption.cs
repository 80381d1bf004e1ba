/*
 * Menu option that opens the online options screen, but first goes through the username screen
 * when no username has been saved and no valid Steam client is running.
 */
using Facepunch.Steamworks;

public class OnlineOption : MenuOption
{
    public override void Activate()
    {
        if (!ExpMenu.LevellingUp)
        {
            // A saved username or a valid running Steam client counts as having a name, and only
            // then are the network settings initialized.
            if (SaveData.GetBool("enteredUsername") || (SteamManager.steamActive && ((BaseSteamworks)Client.Instance).IsValid))
            {
                NetworkManager.InitializeSettings();
                MainMenuManager.instance.GoToScreen(MainMenuManager.Screens.onlineOptions);
                return;
            }
            // Tells the username screen which screen to open once a name has been entered.
            FirstTimeUsernameMenu.nextScreen = MainMenuManager.Screens.onlineOptions;
            MainMenuManager.instance.GoToScreen(MainMenuManager.Screens.usernameMenu);
        }
    }
}
