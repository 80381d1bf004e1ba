/*
 * Menu option that sends play time, rounds and modifier rounds as a Quit analytics event and then
 * closes the game, unless a SceneLoader exists and is already quitting.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuitOption : MenuOption
{
    public override void Activate()
    {
        // When there is no SceneLoader instance, this counts as not quitting, so the event is
        // still sent.
        if (!SceneLoader.instance || !SceneLoader.instance.quitting)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("playTime", GameManager.playingTime);
            dict.Add("roundsPlayed", GameManager.rounds);
            dict.Add("modifierRoundsPlayed", GameManager.modifierRounds);
            GameManager.AnalyticsEvent("Quit", dict);
            SceneLoader.CloseGame();
        }
    }
}
