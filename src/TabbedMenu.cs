using UnityEngine;

/// <summary>
/// The options panel of the pause menu, also opened from the title. It holds menu tabs and passes
/// its active state on to the tab it shows, the first (MenuTab leaves its own active state alone). The pause
/// menu opens and closes it.
/// </summary>
public class TabbedMenu : MonoBehaviour
{
    public bool active;
    public MenuTab[] tabs;

    void Awake()
    {
        if (tabs == null || tabs.Length == 0)
        {
            tabs = GetComponentsInChildren<MenuTab>(true);
        }
    }

    /// <summary>
    /// Runs after the frame's updates, so a tab starts reading input on the frame after it opens and
    /// the press that opened it is not read twice.
    /// </summary>
    void LateUpdate()
    {
        // Opened from the title, the panel closes again once the options screen is left.
        if (active && MainMenuManager.instance != null && MainMenuManager.currentScreen != MainMenuManager.Screens.options && !(GameManager.instance && GameManager.instance.paused))
        {
            active = false;
        }

        for (int i = 0; i < tabs.Length; i++)
        {
            if (tabs[i] != null)
            {
                tabs[i].active = active && i == 0;
            }
        }
    }
}
