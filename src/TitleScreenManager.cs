/*
 * Runs the title screen's press-to-start. While the main menu shows the title and no level-up is
 * running, a Confirm press either skips the intro animation or opens the menu, plays a confirm
 * sound and removes the prompt, the second only once.
 */
using FMODUnity;
using UnityEngine;

public class TitleScreenManager : MonoBehaviour
{

    public GameObject menu;
    public GameObject prompt;

    private bool triggered;


    private bool active = false;

    public static TitleScreenManager instance;

    void Awake()
    {
        instance = this;
    }

    // Update is called once per frame
    void Update()
    {
        active = MainMenuManager.currentScreen == (MainMenuManager.Screens.title) && !ExpMenu.LevellingUp;


        if (active)
        {
            HandleInput();
        }
    }

    void HandleInput()
    {
        if (UIControls.instance.controls.GetButtonDown("Confirm"))
        {
            // An open popup keeps the Confirm press.
            if (PopUpMenu.instance == null || !PopUpMenu.instance.active)
            {
                if (!menu.activeInHierarchy)
                {
                    AnimatorStateInfo state = MainMenuManager.instance.anim.GetCurrentAnimatorStateInfo(0);

                    if (state.IsName("TitleTreadnautsIn")) // hasn't finished bottom-of-screen animation
                    {
                        // New saves cannot skip the intro.
                        if (!SaveLoad.newSave)
                        {
                            Debug.Log("this happened");
                            MainMenuManager.instance.SkipTitleIn(false);
                        }
                    }
                    else if (!triggered) // hasn't triggered yet
                    {
                        // Ignored while the animator is still in PreTitle, so triggered stays
                        // false and a later press can still start.
                        if (!MainMenuManager.instance.anim.GetCurrentAnimatorStateInfo(0).IsName("PreTitle"))
                        { 
                            // Keeps the menu from being opened again by later presses.
                            triggered = true;
                            MainMenuManager.instance.anim.SetBool("pressAnyKey", true);
                            menu.SetActive(true);

                            RuntimeManager.PlayOneShot("event:/UI_Soft_Confirm");
                            Destroy(prompt);
                        }
                    }
                }
            }
        }
    }
}
