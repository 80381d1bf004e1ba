using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's progress: level and experience, named counters, flags and strings. The instance in
/// current is what SaveLoad writes and reads; the map tables, mod presets and target times are
/// static and saved with it. Nothing here touches the disk.
/// </summary>
[Serializable]
public class SaveData
{
    public static SaveData current;

    /// <summary>
    /// Map.Zone RustValley (1) to Tankyo (4); tables are indexed [zone - 1, Map.GetMapNumber()].
    /// </summary>
    public const int zoneCount = 4;
    public const int mapsPerZone = 50;
    /// <summary>
    /// ModManager grows the preset array to 11 slots, so a fresh save starts with that many.
    /// </summary>
    public const int presetSlots = 11;

    public static MapStatus[,] mapStatuses = NewMapStatuses();
    public static MapStatus[,] medleyStatuses = NewMapStatuses();
    public static SavedMods[] savedMods = NewSavedMods();
    public static List<TargetBest> targetBest = new List<TargetBest>();

    /// <summary>
    /// Level starts at 0; exp is what has been earned inside the current level.
    /// </summary>
    public int level;
    public int exp;
    public Dictionary<string, int> ints = new Dictionary<string, int>();
    public Dictionary<string, float> floats = new Dictionary<string, float>();
    public Dictionary<string, bool> bools = new Dictionary<string, bool>();
    public Dictionary<string, string> strings = new Dictionary<string, string>();
    public Dictionary<string, Dictionary<ModManager.Mod, bool>> modTables = new Dictionary<string, Dictionary<ModManager.Mod, bool>>();

    public int GetCurrentLevel()
    {
        return level;
    }

    public int GetCurrentExp()
    {
        return exp;
    }

    /// <summary>
    /// Experience needed to go from level to level + 1: 250 at level 0, 50 more for each level.
    /// A match gives about 125.
    /// </summary>
    public int GetExpFromCurrentLevelToNextLevel(int level)
    {
        return 250 + 50 * Mathf.Max(0, level);
    }

    /// <summary>
    /// Adds experience, going up a level each time the current level's need is reached and
    /// carrying the remainder over.
    /// </summary>
    public void AddExp(int amount)
    {
        exp = Mathf.Max(0, exp + amount);
        while (exp >= GetExpFromCurrentLevelToNextLevel(level))
        {
            exp -= GetExpFromCurrentLevelToNextLevel(level);
            level++;
        }
    }

    public void IncrementLevelTo30()
    {
        if (level < 30)
        {
            level = 30;
            exp = 0;
        }
    }

    /// <summary>
    /// Adds to a whole-number counter; "exp" goes to the level instead. Ignored while no save is
    /// loaded.
    /// </summary>
    public static void ChangeValue(string key, int amount)
    {
        if (current == null)
            return;
        if (key == "exp")
        {
            current.AddExp(amount);
            return;
        }
        int value;
        current.ints.TryGetValue(key, out value);
        current.ints[key] = value + amount;
    }

    public static void ChangeValue(string key, float amount)
    {
        if (current == null)
            return;
        float value;
        current.floats.TryGetValue(key, out value);
        current.floats[key] = value + amount;
    }

    public static bool GetBool(string key)
    {
        bool value;
        return current != null && current.bools.TryGetValue(key, out value) && value;
    }

    public static int GetInt(string key)
    {
        if (current == null)
            return 0;
        int value;
        current.ints.TryGetValue(key, out value);
        return value;
    }

    public static string GetString(string key)
    {
        string value;
        if (current != null && current.strings.TryGetValue(key, out value) && value != null)
            return value;
        return string.Empty;
    }

    public static void Set(string key, bool value)
    {
        if (current != null)
            current.bools[key] = value;
    }

    public static void Set(string key, string value)
    {
        if (current != null)
            current.strings[key] = value ?? string.Empty;
    }

    /// <summary>
    /// Keeps a copy, so later changes to the caller's table are not saved until Set is called
    /// again.
    /// </summary>
    public static void Set(string key, Dictionary<ModManager.Mod, bool> value)
    {
        if (current != null)
            current.modTables[key] = value == null ? new Dictionary<ModManager.Mod, bool>() : new Dictionary<ModManager.Mod, bool>(value);
    }

    /// <summary>
    /// Every map starts enabled and unlocked.
    /// </summary>
    public static MapStatus[,] NewMapStatuses()
    {
        MapStatus[,] statuses = new MapStatus[zoneCount, mapsPerZone];
        for (int z = 0; z < zoneCount; z++)
            for (int m = 0; m < mapsPerZone; m++)
                statuses[z, m] = new MapStatus();
        return statuses;
    }

    public static SavedMods[] NewSavedMods()
    {
        SavedMods[] presets = new SavedMods[presetSlots];
        for (int i = 0; i < presets.Length; i++)
            presets[i] = new SavedMods();
        return presets;
    }

    /// <summary>
    /// Starts a fresh save: level 0, no counters, all maps enabled, empty presets, no target times.
    /// </summary>
    public static void Reset()
    {
        current = new SaveData();
        mapStatuses = NewMapStatuses();
        medleyStatuses = NewMapStatuses();
        savedMods = NewSavedMods();
        targetBest = new List<TargetBest>();
    }
}
