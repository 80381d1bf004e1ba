using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// The machine's settings (volumes, frame cap, anti-aliasing, toggles, language), kept apart from
/// the save in their own file under Application.persistentDataPath and written on every Set. One
/// line per value: "int key value", "float key value" or "bool key 1|0". A key never set answers
/// its default below (0 or false if it has none); languageSetting has none, so HasInt is false
/// and the system language is used.
/// </summary>
public static class SettingsData
{
    public const string fileName = "settings.txt";

    static readonly Dictionary<string, int> defaultInts = new Dictionary<string, int> {
        { "masterVolSetting", 100 },
        { "musicVolSetting", 100 },
        { "ambientVolSetting", 100 },
        { "sfxVolSetting", 100 },
        { "frameCapSetting", 60 },
        { "antiAliasSetting", 2 },
        { "resolutionXSetting", 1920 },
        { "resolutionYSetting", 1080 }
    };

    static readonly Dictionary<string, bool> defaultBools = new Dictionary<string, bool> {
        { "surroundSetting", true },
        { "shakeSetting", true },
        { "rumbleSetting", true },
        { "grassSetting", true },
        { "onlineEmoteTextSetting", true },
        { "tankRelativeSetting", false }
    };

    static readonly Dictionary<string, float> defaultFloats = new Dictionary<string, float> {
        { "cameraZoomOffset", 0f }
    };

    static Dictionary<string, int> ints;
    static Dictionary<string, bool> bools;
    static Dictionary<string, float> floats;
    /// <summary>
    /// The file the values above came from; a different persistentDataPath reads again.
    /// </summary>
    static string loadedPath;

    public static string GetPath()
    {
        return Path.Combine(Application.persistentDataPath, fileName);
    }

    public static bool GetBool(string key)
    {
        Refresh();
        bool value;
        if (bools.TryGetValue(key, out value) || defaultBools.TryGetValue(key, out value))
            return value;
        return false;
    }

    public static int GetInt(string key)
    {
        Refresh();
        int value;
        if (ints.TryGetValue(key, out value) || defaultInts.TryGetValue(key, out value))
            return value;
        return 0;
    }

    public static float GetFloat(string key)
    {
        Refresh();
        float value;
        if (floats.TryGetValue(key, out value) || defaultFloats.TryGetValue(key, out value))
            return value;
        return 0f;
    }

    public static bool HasInt(string key)
    {
        Refresh();
        return ints.ContainsKey(key) || defaultInts.ContainsKey(key);
    }

    public static void Set(string key, bool value)
    {
        Refresh();
        bools[key] = value;
        Write();
    }

    public static void Set(string key, int value)
    {
        Refresh();
        ints[key] = value;
        Write();
    }

    /// <summary>
    /// Reads the file once per data folder. A missing or unreadable file gives the defaults; a bad
    /// line is skipped.
    /// </summary>
    static void Refresh()
    {
        string path = GetPath();
        if (path == loadedPath && ints != null)
            return;
        loadedPath = path;
        ints = new Dictionary<string, int>();
        bools = new Dictionary<string, bool>();
        floats = new Dictionary<string, float>();
        if (!File.Exists(path))
            return;
        string[] lines;
        try
        {
            lines = File.ReadAllLines(path, Encoding.UTF8);
        }
        catch (Exception e)
        {
            Debug.LogError("Settings could not be read: " + e.Message);
            return;
        }
        foreach (string line in lines)
        {
            string[] f = line.Trim().Split(' ');
            if (f.Length != 3)
                continue;
            int i;
            float x;
            if (f[0] == "int" && int.TryParse(f[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                ints[f[1]] = i;
            else if (f[0] == "bool" && (f[2] == "1" || f[2] == "0"))
                bools[f[1]] = f[2] == "1";
            else if (f[0] == "float" && float.TryParse(f[2], NumberStyles.Float, CultureInfo.InvariantCulture, out x))
                floats[f[1]] = x;
        }
    }

    static void Write()
    {
        List<string> lines = new List<string>();
        foreach (KeyValuePair<string, int> pair in ints)
            lines.Add("int " + pair.Key + " " + pair.Value.ToString(CultureInfo.InvariantCulture));
        foreach (KeyValuePair<string, bool> pair in bools)
            lines.Add("bool " + pair.Key + " " + (pair.Value ? 1 : 0));
        foreach (KeyValuePair<string, float> pair in floats)
            lines.Add("float " + pair.Key + " " + pair.Value.ToString("R", CultureInfo.InvariantCulture));
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(loadedPath));
            File.WriteAllLines(loadedPath, lines.ToArray(), new UTF8Encoding(false));
        }
        catch (Exception e)
        {
            Debug.LogError("Settings could not be written: " + e.Message);
        }
    }
}
