/// <summary>
/// Mods that exclude each other (e.g. low, normal and zero gravity): at most one of them is on.
/// </summary>
[System.Serializable]
public class ModGroup
{
    public ModObject[] mods;
}
