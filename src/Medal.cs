using UnityEngine;

/// <summary>
/// An end-of-match award. A player qualifies when one of their match stats reaches the threshold
/// (or, with atMost, stays at or under it, e.g. no deaths).
/// </summary>
[CreateAssetMenu]
public class Medal : ScriptableObject
{
    public string medalName;
    public int medalLocalizedIndex;
    public Sprite sprite;
    /// <summary>
    /// The coolest medal a player qualifies for wins; ties are picked at random.
    /// </summary>
    public float coolness;
    /// <summary>
    /// Several players may hold this medal at once.
    /// </summary>
    public bool infiniteCopies;

    public PlayerData.Stat stat;
    public float threshold;
    public bool atMost;

    public bool Qualified(PlayerData data)
    {
        float value;
        if (data == null || data.stats == null || !data.stats.TryGetValue(stat, out value))
        {
            return false;
        }
        return atMost ? value <= threshold : value >= threshold;
    }
}
