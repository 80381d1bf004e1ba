/*
 * Menu option that, unless a level-up is in progress, records an analytics event, clears the
 * players, fades out the main music and loads the credits scene.
 */
using UnityEngine;

public class CreditsOption : MenuOption
{
    public const string credits = "Credits";

    public override void Activate()
    {
        if (!ExpMenu.LevellingUp)
        {
            GameManager.AnalyticsEvent("DiscordOption");
            GameManager.instance.ClearPlayers();
            MusicManager.instance.startFadeOut(MusicManager.instance.masteri);
            SceneLoader.LoadSceneByName(credits);
        }
    }
}
