/*
 * Collects a username the first time the game runs. While the menu is active its text field stays
 * selected. Pressing Start moves to the static nextScreen, records that a name was entered, sends
 * the name to GameSparks if it differs from the saved one, and saves. Start is the only input
 * handled, because the overridden HandleInput replaces base navigation and Cancel.
 */
using FMODUnity;
using UnityEngine;

public class FirstTimeUsernameMenu : BasicMenu
{
    /// <summary>
    /// Static, so it has to be set before this screen is shown.
    /// </summary>
    public static MainMenuManager.Screens nextScreen;
    public RoomCode field;
    public override void Update()
    {
        base.Update();

        if(active)
        {
            field.selected = true;
        }

        // Slides the panel whether or not hideOnDisable is set.
        Vector2 desiredPos = active == true ? enabledPos : disabledPos;
        rt.anchoredPosition = Vector3.Lerp(rt.anchoredPosition, desiredPos, 8f * Time.unscaledDeltaTime);
    }




    protected override void HandleInput()
    {
        if(UIControls.instance.controls.GetButtonDown("Start"))
        {
            RuntimeManager.PlayOneShot("event:/UI_Soft_Confirm");
            print("setting username");

            MainMenuManager.instance.GoToScreen(nextScreen);
            SaveData.Set("enteredUsername", true);
            SetGamesparksName(field.text);

            field.selected = false;
            SaveLoad.Save();

        }

    }

    public void SetGamesparksName(string text)
    {
        try
        {
            // The service is only called when the name differs from the saved one, but the name is
            // saved either way. If an exception is thrown first, it is logged and the name is not
            // saved.
            if (!text.Equals(SaveData.GetString("username")))
            {
                GameSparksManager.instance.ChangeUsername(text);
                GameSparksManager.SetName(text);
            }

            SaveData.Set("username", text);
        }
        catch(System.Exception e)
        {
            Debug.LogError("Failed to set gamesparks name. " + e);
        }
    }
}
