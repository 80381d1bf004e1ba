/*
 * Menu option that records an analytics event and then opens an external invite link with the
 * platform's URL handler.
 */
using UnityEngine;

public class DiscordOption : MenuOption
{
    public override void Activate()
    {
        GameManager.AnalyticsEvent("DiscordOption");
        Application.OpenURL("https://chat.example/invite");
    }
}
