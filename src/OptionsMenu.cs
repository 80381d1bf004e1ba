/*
 * Options tab that, when backed out of, returns to the previous screen. When this is the options
 * tab and settings have changed, it also pushes the username, saves, reapplies the WASD bindings
 * and reports the current settings as an analytics event. Awake puts the newest instance in a
 * static field so other code can reach it.
 */
using System.Collections.Generic;
using UnityEngine;

public class OptionsMenu : MenuTab
{
    public UsernameOption usernameOption;

    public static OptionsMenu instance;

    public TabbedMenu menu;

    private void Awake()
    {
        instance = this;
    }

    public override void BackOut()
    {
        // Nothing happens when the previous screen is the one already showing.
        if (previousScreen != activeScreen)
        {
            // The screen change needs a LobbyManager instance, but the save below runs whether or
            // not one exists.
            if (LobbyManager.instance != null)
            {
                Debug.Log("Backing out.");
                MainMenuManager.instance.GoToScreen(previousScreen);
            }
            if (isOptions && BasicMenu.optionsDirty)
            {
                usernameOption.SetGamesparksName();
                // The flag is cleared here, so a second BackOut neither saves nor reports again
                // until settings change.
                BasicMenu.optionsDirty = false;
                SaveLoad.Save();
                UIControls.instance.AddWASD();
                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict.Add("Language", SettingsData.GetInt("languageSetting"));
                // Volume and resolution are sent as strings; for example, 1920 and 1080 become
                // "1920x1080".
                dict.Add("Music Volume", string.Empty + SettingsData.GetInt("musicVolSetting"));
                dict.Add("Resolution", string.Empty + SettingsData.GetInt("resolutionXSetting") + "x" + SettingsData.GetInt("resolutionYSetting"));
                dict.Add("Screenshake", SettingsData.GetBool("shakeSetting"));
                dict.Add("Rumble", SettingsData.GetBool("rumbleSetting"));
                GameManager.AnalyticsEvent("OptionsChanged", dict);
            }
        }
    }
}
