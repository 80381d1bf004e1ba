using System;
using System.Collections.Generic;

/// <summary>
/// One modifier preset slot: which mods are on, the round length and the game mode.
/// </summary>
[Serializable]
public class SavedMods
{
    public Dictionary<ModManager.Mod, bool> savedModArray = new Dictionary<ModManager.Mod, bool>();
    public int roundLength;
    public ModManager.GameMode savedGameMode;
}
