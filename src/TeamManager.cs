/*
 * Tracks one captain each for teams 0 and 1, in a static array shared by all instances. Team
 * colors, textures and scores are read from the captain, with defaults when a team has none.
 * UpdateCaptains drops captains that changed team or lost their living character, then refills
 * empty slots with the first active player of that team.
 */
using UnityEngine;

public class TeamManager : MonoBehaviour
{
    public GameManager game;
    public Color defaultColor;

    public static PlayerData[] captains = new PlayerData[2];

    /// <summary>
    /// With removeIfDead false, invalid captains are kept and only empty slots are filled.
    /// </summary>
    public static void UpdateCaptains(bool removeIfDead = true)
    {
        for (int i = 0; i <= 1; ++i)
        {
            if (captains[i] != null)
            {
                // A captain whose team no longer matches its slot also counts as invalid.
                if (captains[i].team != i || captains[i].player == null || captains[i].player.dead || captains[i].character == null)
                {
                    if (removeIfDead)
                        captains[i] = null;
                }
            }

            if (captains[i] == null)
            {
                for (int j = 0; j < GameManager.instance.activePlayers.Count; ++j)
                {
                    if (GameManager.instance.activePlayers[j].team == i)
                    {
                        captains[i] = GameManager.instance.activePlayers[j];
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears every slot holding this player, then lets UpdateCaptains pick replacements.
    /// </summary>
    public static void RemoveFromCaptains(PlayerData data)
    {
        for (int i = 0; i < captains.Length; ++i)
        {
            Debug.Log(data);
            Debug.Log(captains[i]);
            if (captains[i] == data)
                captains[i] = null;
        }

        UpdateCaptains();
    }

    public Color GetColor(int team)
    {
        // Out-of-range teams, and teams without a captain or character, get defaultColor.
        if (team < 0 || team > 1 || captains[team] == null || captains[team].character == null)
            return defaultColor;

        return captains[team].GetColor();
    }

    public Color GetStampColor(int team)
    {
        if (team < 0 || team > 1 || captains[team] == null || captains[team].character == null)
            return defaultColor;

        return captains[team].character.stampColor;
    }

    public Texture GetTexture(int team)
    {
        if (team < 0 || team > 1 || captains[team] == null || captains[team].character == null)
            return null;

        return captains[team].character.cloudRenderTexture;
    }

    /// <summary>
    /// No range check, so an index other than 0 or 1 throws.
    /// </summary>
    public PlayerData GetCaptain(int i)
    {
        return captains[i];
    }

    public int GetScore(int team)
    {
        if (team < 0 || team > 1 || captains[team] == null)
            return 0;

        return captains[team].score;
    }

    /// <summary>
    /// True only when both slots hold a captain.
    /// </summary>
    public bool TeamsReady()
    {
        for (int i = 0; i <= 1; ++i)
        {
            if (captains[i] == null)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the larger of the two team sizes; players with any other team value aren't counted.
    /// </summary>
    public static int MaxTeamSize()
    {
        int maxSize = 0;

        for (int i = 0; i < 2; ++i)
        {
            int size = TeamSize(i);
            if (size > maxSize)
            {
                maxSize = size;
            }
        }

        return maxSize;
    }

    public static int TeamSize(int team)
    {
        int num = 0;
        foreach (PlayerData data in GameManager.instance.activePlayers)
        {
            if (data.team == team)
            {
                ++num;
            }
        }
        return num;
    }
}
