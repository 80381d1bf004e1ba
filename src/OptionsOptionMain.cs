/// <summary>
/// Menu option that switches the main menu to the options screen.
/// </summary>
public class OptionsOptionMain : MenuOption
{
    public override void Activate()
    {
        MainMenuManager.instance.GoToScreen(MainMenuManager.Screens.options);
    }
}
