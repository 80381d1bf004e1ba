using UnityEngine;

/// <summary>
/// One modifier as an asset: its icon and text rows, how random picks and crates treat it, and
/// when it unlocks.
/// </summary>
[CreateAssetMenu]
public class ModObject : ScriptableObject
{
    public ModManager.Mod type;
    public Sprite icon;

    public int nameIndex;
    public int descriptionIndex;
    /// <summary>
    /// Text row shown when the mod comes out of a crate; -1 shows the mod's name.
    /// </summary>
    public int crateNameIndex = -1;

    public int unlockedAtLevel = 0;

    public bool excludeFromRandom;
    public bool excludeFromChaos;
    public bool currentlyAllowed = true;
    public bool enabledByDefault;

    /// <summary>
    /// Locked and banned mods never come out of crates.
    /// </summary>
    public bool locked;
    public bool banned;
    public float crateWeight = 1;

    public int GetCrateNameIndex()
    {
        if (crateNameIndex >= 0)
        {
            return crateNameIndex;
        }
        return nameIndex;
    }
}
