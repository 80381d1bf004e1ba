using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Writes and reads SaveData as a text file under Application.persistentDataPath, one entry per
/// line, fields split by spaces, texts URL-escaped so they hold no spaces or line breaks:
///   SAVE 1
///   level 3 / exp 120
///   int kills 5 / float playTime 12.5 / bool enteredUsername 1 / string username Ann%20B
///   mods currentMods BigTanks=1,Grapple=0   ("-" for an empty table)
///   map zone number locked enabled / medley zone number locked enabled   (changed maps only)
///   target clearTime sceneName
///   preset slot gameMode roundLength mods
///   END
/// A file without the first or last line, or with a line that does not parse, is corrupt.
/// </summary>
public static class SaveLoad
{
    public const string fileName = "save.txt";
    const string header = "SAVE 1";
    const string footer = "END";

    /// <summary>
    /// True when the last Load or NewFile started a fresh save.
    /// </summary>
    public static bool newSave;

    public static string GetPath()
    {
        return Path.Combine(Application.persistentDataPath, fileName);
    }

    /// <summary>
    /// Fills SaveData.current from the file. No file makes a new save and answers true; an
    /// unreadable or corrupt file leaves SaveData.current as it was and answers false.
    /// </summary>
    public static bool Load()
    {
        string path = GetPath();
        if (!File.Exists(path))
        {
            NewFile();
            return true;
        }
        try
        {
            Read(File.ReadAllLines(path, Encoding.UTF8));
            newSave = false;
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError("Save file could not be read: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Starts a fresh save and writes it at once.
    /// </summary>
    public static void NewFile()
    {
        SaveData.Reset();
        newSave = true;
        Write();
    }

    /// <summary>
    /// Writes the file and shows the save icon.
    /// </summary>
    public static void Save()
    {
        if (SaveData.current == null)
            return;
        Write();
        if (GUIManager.instance != null)
            GUIManager.instance.Save();
    }

    static void Write()
    {
        SaveData data = SaveData.current;
        List<string> lines = new List<string>();
        lines.Add(header);
        lines.Add("level " + data.level);
        lines.Add("exp " + data.exp);
        foreach (KeyValuePair<string, int> pair in data.ints)
            lines.Add("int " + Escape(pair.Key) + " " + pair.Value);
        foreach (KeyValuePair<string, float> pair in data.floats)
            lines.Add("float " + Escape(pair.Key) + " " + pair.Value.ToString("R", CultureInfo.InvariantCulture));
        foreach (KeyValuePair<string, bool> pair in data.bools)
            lines.Add("bool " + Escape(pair.Key) + " " + (pair.Value ? 1 : 0));
        foreach (KeyValuePair<string, string> pair in data.strings)
            lines.Add("string " + Escape(pair.Key) + " " + Escape(pair.Value));
        foreach (KeyValuePair<string, Dictionary<ModManager.Mod, bool>> pair in data.modTables)
            lines.Add("mods " + Escape(pair.Key) + " " + WriteMods(pair.Value));
        WriteStatuses(lines, "map", SaveData.mapStatuses);
        WriteStatuses(lines, "medley", SaveData.medleyStatuses);
        foreach (TargetBest best in SaveData.targetBest)
        {
            if (best != null)
                lines.Add("target " + best.clearTime + " " + Escape(best.map));
        }
        for (int i = 0; i < SaveData.savedMods.Length; i++)
        {
            SavedMods preset = SaveData.savedMods[i];
            if (preset != null)
                lines.Add("preset " + i + " " + preset.savedGameMode + " " + preset.roundLength + " " + WriteMods(preset.savedModArray));
        }
        lines.Add(footer);

        // Written beside the old file first, so a failed write never leaves half a save.
        string path = GetPath();
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        string temp = path + ".tmp";
        File.WriteAllLines(temp, lines.ToArray(), new UTF8Encoding(false));
        if (File.Exists(path))
            File.Delete(path);
        File.Move(temp, path);
    }

    static void WriteStatuses(List<string> lines, string name, MapStatus[,] statuses)
    {
        for (int z = 0; z < statuses.GetLength(0); z++)
        {
            for (int m = 0; m < statuses.GetLength(1); m++)
            {
                // Only maps that differ from a new save's (enabled, unlocked) are written.
                MapStatus s = statuses[z, m];
                if (s != null && (s.locked || !s.enabled))
                    lines.Add(name + " " + z + " " + m + " " + (s.locked ? 1 : 0) + " " + (s.enabled ? 1 : 0));
            }
        }
    }

    /// <summary>
    /// Parses everything into new objects first and only then replaces the live data, so a
    /// corrupt file changes nothing.
    /// </summary>
    static void Read(string[] lines)
    {
        if (lines.Length < 2 || lines[0].Trim() != header || lines[lines.Length - 1].Trim() != footer)
            throw new FormatException("missing header or end line");

        SaveData data = new SaveData();
        MapStatus[,] maps = SaveData.NewMapStatuses();
        MapStatus[,] medleys = SaveData.NewMapStatuses();
        List<SavedMods> presets = new List<SavedMods>(SaveData.NewSavedMods());
        List<TargetBest> bests = new List<TargetBest>();

        for (int i = 1; i < lines.Length - 1; i++)
        {
            string line = lines[i].Trim();
            if (line.Length == 0)
                continue;
            string[] f = line.Split(' ');
            switch (f[0])
            {
                case "level":
                    Need(f, 2);
                    data.level = ParseInt(f[1]);
                    break;
                case "exp":
                    Need(f, 2);
                    data.exp = ParseInt(f[1]);
                    break;
                case "int":
                    Need(f, 3);
                    data.ints[Unescape(f[1])] = ParseInt(f[2]);
                    break;
                case "float":
                    Need(f, 3);
                    data.floats[Unescape(f[1])] = float.Parse(f[2], NumberStyles.Float, CultureInfo.InvariantCulture);
                    break;
                case "bool":
                    Need(f, 3);
                    data.bools[Unescape(f[1])] = ParseBool(f[2]);
                    break;
                case "string":
                    Need(f, 3);
                    data.strings[Unescape(f[1])] = Unescape(f[2]);
                    break;
                case "mods":
                    Need(f, 3);
                    data.modTables[Unescape(f[1])] = ReadMods(f[2]);
                    break;
                case "map":
                case "medley":
                    {
                        Need(f, 5);
                        int z = ParseInt(f[1]);
                        int m = ParseInt(f[2]);
                        MapStatus[,] table = f[0] == "map" ? maps : medleys;
                        // Entries outside the table's size are from a bigger table and are dropped.
                        if (z >= 0 && m >= 0 && z < table.GetLength(0) && m < table.GetLength(1))
                        {
                            table[z, m].locked = ParseBool(f[3]);
                            table[z, m].enabled = ParseBool(f[4]);
                        }
                        break;
                    }
                case "target":
                    Need(f, 3);
                    bests.Add(new TargetBest(ParseInt(f[1]), Unescape(f[2])));
                    break;
                case "preset":
                    {
                        Need(f, 5);
                        int slot = ParseInt(f[1]);
                        if (slot < 0 || slot > 1000)
                            throw new FormatException("bad preset slot " + slot);
                        SavedMods preset = new SavedMods();
                        preset.savedGameMode = (ModManager.GameMode)Enum.Parse(typeof(ModManager.GameMode), f[2]);
                        preset.roundLength = ParseInt(f[3]);
                        preset.savedModArray = ReadMods(f[4]);
                        while (presets.Count <= slot)
                            presets.Add(new SavedMods());
                        presets[slot] = preset;
                        break;
                    }
                default:
                    throw new FormatException("unknown entry '" + f[0] + "'");
            }
        }

        SaveData.current = data;
        SaveData.mapStatuses = maps;
        SaveData.medleyStatuses = medleys;
        SaveData.savedMods = presets.ToArray();
        SaveData.targetBest = bests;
    }

    static string WriteMods(Dictionary<ModManager.Mod, bool> mods)
    {
        if (mods == null || mods.Count == 0)
            return "-";
        StringBuilder sb = new StringBuilder();
        foreach (KeyValuePair<ModManager.Mod, bool> pair in mods)
        {
            if (sb.Length > 0)
                sb.Append(',');
            sb.Append(pair.Key).Append('=').Append(pair.Value ? 1 : 0);
        }
        return sb.ToString();
    }

    static Dictionary<ModManager.Mod, bool> ReadMods(string s)
    {
        Dictionary<ModManager.Mod, bool> mods = new Dictionary<ModManager.Mod, bool>();
        if (s == "-")
            return mods;
        foreach (string entry in s.Split(','))
        {
            string[] kv = entry.Split('=');
            if (kv.Length != 2)
                throw new FormatException("bad mod entry '" + entry + "'");
            mods[(ModManager.Mod)Enum.Parse(typeof(ModManager.Mod), kv[0])] = ParseBool(kv[1]);
        }
        return mods;
    }

    static void Need(string[] fields, int count)
    {
        if (fields.Length != count)
            throw new FormatException("'" + fields[0] + "' needs " + count + " fields");
    }

    static int ParseInt(string s)
    {
        return int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
    }

    static bool ParseBool(string s)
    {
        if (s == "1")
            return true;
        if (s == "0")
            return false;
        throw new FormatException("bad flag '" + s + "'");
    }

    static string Escape(string s)
    {
        // An empty text is written as a lone "%" so the line keeps its field count.
        return string.IsNullOrEmpty(s) ? "%" : Uri.EscapeDataString(s);
    }

    static string Unescape(string s)
    {
        return s == "%" ? string.Empty : Uri.UnescapeDataString(s);
    }
}
