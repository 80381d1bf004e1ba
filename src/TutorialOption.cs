/*
 * Menu option that, unless a level-up is in progress, clears the players, makes the prompting
 * player the single-player controller, switches to tutorial mode with a test player, swaps the
 * music for tutorial ambience and loads the tutorial scene.
 */
using UnityEngine;

public class TutorialOption : MenuOption
{
    public override void Activate()
    {
        if (!ExpMenu.LevellingUp)
        {
            GameManager.instance.ClearPlayers();
            GameManager.instance.singlePlayerController = PromptManager.GetActivePlayer();
            ModManager.SetGameMode(ModManager.GameMode.Tutorial);
            GameManager.instance.AddTestPlayer();
            MusicManager.instance.startFadeOut(MusicManager.instance.masteri);
            MusicManager.instance.loadAmbience("event:/Tutorial_Ambience");
            SceneLoader.LoadSceneByName("Tutorial");
        }
    }
}
