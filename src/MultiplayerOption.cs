/// <summary>
/// Menu option that disconnects from Photon and then sends the main menu to the lobby screen.
/// </summary>
public class MultiplayerOption : MenuOption
{
    public override void Activate()
    {
        PhotonNetwork.Disconnect();
        MainMenuManager.instance.GoToScreen(MainMenuManager.Screens.lobby);
    }
}
