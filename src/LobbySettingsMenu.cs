/*
 * Edits the room password in a panel that slides between three positions. It is at activePos while
 * active, at hiddenPos while the onlineOptions screen is current, and at inactivePos otherwise.
 * While active, the password field stays selected. Cancel or ContextAction1 goes back without
 * saving, and Start copies the field into NetworkManager.password before going back.
 */
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LobbySettingsMenu : BasicMenu
{
    public Vector3 inactivePos;
    public Vector3 hiddenPos;
    public Vector3 activePos;

    public TextMeshProUGUI errorText;

    public RoomCode passwordOption;
    public override void Start()
    {
        base.Start();

        // Starts at the inactive position rather than sliding in from the scene layout.
        rt.anchoredPosition = inactivePos;
    }

    protected override void HandleInput()
    {
       // Going back only happens when there is a separate previous screen. The early return skips
       // the Start handling in that frame.
       if(UIControls.instance.controls.GetButtonDown("Cancel") || UIControls.instance.controls.GetButtonDown("ContextAction1"))
        {
            if (previousScreen != activeScreen)
            {
                RuntimeManager.PlayOneShot("event:/UI_Cancel");
                MainMenuManager.instance.GoToScreen(previousScreen);
                passwordOption.selected = false;
                Select(selection);
                return;
            }
        }

        if (UIControls.instance.controls.GetButtonDown("Start"))
        {

                print("exiting lobby settings");
                Debug.Log("password: " + (string.IsNullOrEmpty(passwordOption.text) ? "none" : "set"));

                // An empty field stores an empty password, which the log above reports as "none".
                NetworkManager.password = passwordOption.text;

             

            MainMenuManager.instance.GoToScreen(previousScreen);
           
            DisplayError(string.Empty);
            RuntimeManager.PlayOneShot("event:/UI_Soft_Confirm");
            passwordOption.selected = false;

        }

        Select(selection);
    }

    public override void Update()
    {
        base.Update();

        // Runs in addition to the call inside base.Update, so both use this override.
        UpdateVisuals();
    }


    /// <summary>
    /// Does not call the base version. Being active also forces the password field selected and the
    /// background fade on.
    /// </summary>
    protected override void UpdateVisuals()
    {
        
        Vector3 desiredPos = hiddenPos;

        if (active)
        {
            passwordOption.selected = true;
            fade.active = true;
            desiredPos = activePos;
        }
        else if(MainMenuManager.currentScreen != MainMenuManager.Screens.onlineOptions)
        {

            desiredPos = inactivePos;
        }


        rt.anchoredPosition = Vector3.Lerp(rt.anchoredPosition, desiredPos, 8 * Time.unscaledDeltaTime);
       
    }

    public void Dismiss()
    {

    }

    public void DisplayError(string message)
    {
        errorText.text = message;
    }
}
