/*
 * Each frame, shows the notification bubble only while the mod menu has never been opened, enough
 * games have been played and the current game is not modded.
 */
using UnityEngine;

public class ModBubble : MonoBehaviour
{
    public GameObject bubble;

    public int minGamesPlayed;

    private void Start()
    {
    }

    private void Update()
    {
        bubble.SetActive(!SaveData.GetBool("modMenuOpened") && SaveData.GetInt("gamesPlayed") >= minGamesPlayed && !ModManager.instance.ModdedGame());
    }
}
