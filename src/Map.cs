/*
 * Describes one map as an asset: its scene, zone, unlock level, bans and medal times. Playable
 * weighs the save data's enabled flags, the lock state and the mod and mode bans to decide whether
 * the map can be picked. GetMapNumber derives the map's second index into the save data's status
 * tables from the scene path.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

[CreateAssetMenu]
public class Map : ScriptableObject
{
    public enum Zone { Tutorial, RustValley, Dreamland, Tankorage, Tankyo, Random = 99 }

    [HideInInspector]
    public string scenePath;

    public string mapName;
    public string displayName;

    public string[] tags;


    public Zone zone;

    public bool targetMap;
    public bool cameraTracking = false;

    public bool locked;
    public int unlockedAtLevel = 0;

    public List<ModManager.Mod> bannedMods;
    public List<ModManager.GameMode> bannedModes;
    public bool bannedForMatchmaking = false;

    public int[] medalTimes = new int[] { 2000, 1500, 1000, 800 };

    public float deathmatchSpawnMarginOverride = -1;
    public float deathmatchEnemyDistanceOverride = -1;


    private int mapNumber = -1;

    public bool Playable(bool overrideBans = false, bool overridePlayerChoice = false, bool medley = false)
    {
        // Maps the player turned off, or turned off for medley, are refused outside online
        // matchmaking unless overridePlayerChoice is set.
        if ((!SaveData.mapStatuses[(int)zone - 1, GetMapNumber()].enabled && !medley) || (!SaveData.medleyStatuses[(int)zone - 1, GetMapNumber()].enabled && medley))
        {
            if (!overridePlayerChoice)
            {
                if (!NetworkManager.Online() || NetworkManager.currentMode != NetworkManager.Mode.Matchmaking)
                {
                    return false;
                }
            }
        }

        // Locked maps are likewise still allowed in online matchmaking.
        if (IsLocked())
        {
            if (!NetworkManager.Online() || NetworkManager.currentMode != NetworkManager.Mode.Matchmaking)
            {
                return false;
            }
        }

        if (bannedForMatchmaking && NetworkManager.Online() && NetworkManager.currentMode == NetworkManager.Mode.Matchmaking)
        {
            return false;
        }

        // overrideBans skips the checks against active mods and the current game mode.
        if (!overrideBans)
        {
            foreach (ModManager.Mod mod in bannedMods)
            {
                if (ModManager.ModActive(mod))
                {
                    return false;
                }

            }


            foreach (ModManager.GameMode mode in bannedModes)
            {
                if (ModManager.GetCurrentMode() == mode)
                {
                    return false;
                }
            }
        }

        return true; //so far, so good!
    }

    public int GetMapNumber()
    {
        if (mapNumber == -1)//not yet calculated
        {
            int mapNum = -1;


            // Takes the first run of digits anywhere in the path, e.g. Map3 gives 3 and mapNumber
            // 2.
            Match match = Regex.Match(scenePath, @"\d+");
            string s = match.Value;

            // With no digits TryParse leaves 0, giving -1, which still reads as not calculated, so
            // the parse repeats on each call.
            int.TryParse(s, out mapNum);


            mapNumber = mapNum - 1; //-1 cause 0-start
        }


        return mapNumber;
    }

    public bool IsInZone(Zone z)
    {
        return zone == z;
    }

    public bool IsLocked()
    {
        // Locked by the flag, or while the save's current level is below unlockedAtLevel.
        return locked || SaveData.current.GetCurrentLevel() < unlockedAtLevel;

    }

    public string GetName()
    {
        if (IsLocked())
        {
            return "???";
        }

        return mapName;
    }
}
