/*
 * Gives menus one input source. Every frame it assigns every connected controller to Rewired's
 * system player, which NavButtonHeld reads. ButtonHeld and ButtonPressed instead scan every
 * Rewired player except System, can skip players that GameManager reports in use, and return false
 * while a scene loads. AddWASD and RemoveWASD switch a set of keyboard maps on the system player.
 */
using UnityEngine;
using System.Diagnostics;

public class UIControls : MonoBehaviour
{

    public bool WASDEnabled;

    public static UIControls instance;
    int rewiredID = 0;
    public Rewired.Player controls;
    // Use this for initialization

    void Awake()
    {

        if (instance == null)
        {
            instance = this;

        }
        controls = Rewired.ReInput.players.SystemPlayer;
    }
    // Update is called once per frame
    void Update()
    {
            // Cleared and refilled every frame, so controllers added or removed since the last
            // frame are picked up.
            controls.controllers.ClearAllControllers();

            foreach(Rewired.Controller c in Rewired.ReInput.controllers.Controllers)
            {
                // Passing false keeps the controller assigned to its other players as well.
                controls.controllers.AddController(c,false);
            }


    }
    public void RemoveWASD()
    {
        UnityEngine.Debug.Log("Removing WASD.");

        // Disables the keyboard maps with category id 1 and layout id 7, and logs the call's
        // result.
        UnityEngine.Debug.Log(controls.controllers.maps.SetMapsEnabled(false, Rewired.ControllerType.Keyboard,1,7));

        WASDEnabled = false;
    }
    public void AddWASD()
    {
        UnityEngine.Debug.Log("Enabling WASD.");

        UnityEngine.Debug.Log(controls.controllers.maps.SetMapsEnabled(true,Rewired.ControllerType.Keyboard,1,7));

        WASDEnabled = true;
    }

    public bool ButtonHeld(string button, bool excludeAssignedControllers = false)
    {
        if (SceneLoader.loading)
        {
            return false;
        }
        foreach (Rewired.Player c in Rewired.ReInput.players.AllPlayers)
        {

            if (c.name != "System" && c.GetButton(button))
            {

                // With excludeAssignedControllers false, any non-system press counts. With it
                // true, only players that GameManager does not report in use count.
                if (!GameManager.ControllerInUse((c))||!excludeAssignedControllers)
                {
                    return true;
                }
            }
        }
        return false;
    }
    public bool NavButtonHeld(string button, bool positive = true)
    {
        Rewired.Player c = controls;
        // True on the first press frame, or on repeat ticks while GetNegativeButtonShortPress also
        // holds; the positive branch does the same with the positive calls.
        if (!positive)
            return c.GetNegativeButtonDown(button) || (c.GetNegativeButtonRepeating(button) && c.GetNegativeButtonShortPress(button));
        else

            return c.GetButtonDown(button) || (c.GetButtonRepeating(button) && c.GetButtonShortPress(button));
    }


    public bool ButtonPressed(string button, bool excludeAssignedControllers = false)
    {
        if (SceneLoader.loading)
        {
            return false;
        }

        foreach (Rewired.Player c in Rewired.ReInput.players.AllPlayers)
        {

            if (c.name != "System" && c.GetButtonDown(button))
            {
                if (!GameManager.ControllerInUse((c)) ||!excludeAssignedControllers)
                {
                    return true;
                }
            }
        }
        return false;
    }
    public bool ModsHeld()
    {

        return ButtonHeld("ContextAction1");
    }
}
