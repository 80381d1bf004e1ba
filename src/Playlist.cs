using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A zone's maps (or, for a medley, maps from every zone) and the zone's music. Scramble shuffles
/// the order the maps are played in, never the maps list itself, so an index into maps names the
/// same map on every client (NetworkManager.SyncMap sends it).
/// </summary>
[CreateAssetMenu]
public class Playlist : ScriptableObject
{
    public List<Map> maps;

    public bool medley;
    public int num;
    public string listName;

    public string soundtrackPath;
    public string ambiencePath;

    public int unlockedAtLevel = 0;

    const string winner = "Winner";

    // Indices into maps in the order they are played.
    List<int> order;
    // Position in order of the level in progress; -1 until NextLevel runs after a Scramble.
    int position = -1;
    // Index into maps of the level in progress.
    int currentMap = 0;

    public bool IsLocked()
    {
        return SaveData.current.GetCurrentLevel() < unlockedAtLevel;
    }

    public Map GetCurrentLevel()
    {
        if (maps == null || currentMap < 0 || currentMap >= maps.Count)
        {
            return null;
        }
        return maps[currentMap];
    }

    public int GetCurrentMapIndex()
    {
        return currentMap;
    }

    /// <summary>
    /// Marks a map as the level in progress without loading it; NextLevel goes on from it.
    /// </summary>
    public void SetCurrentLevel(Map map)
    {
        int index = maps.IndexOf(map);
        if (index < 0)
        {
            return;
        }
        currentMap = index;
        position = GetOrder().IndexOf(index);
    }

    /// <summary>
    /// Shuffles the play order and starts it over. The level in progress stays current.
    /// </summary>
    public void Scramble()
    {
        order = new List<int>();
        for (int i = 0; i < maps.Count; i++)
        {
            order.Insert(Random.Range(0, order.Count + 1), i);
        }
        position = -1;
    }

    /// <summary>
    /// Loads the next map in the play order that the players left enabled (medleyStatuses for a
    /// medley) and that is not locked or banned by the current mods and mode. After the last map
    /// the order starts again from the first. When no map qualifies, the next one in the order is
    /// played anyway. Returns the map loaded, or null when the playlist has no maps.
    /// </summary>
    public Map NextLevel()
    {
        List<int> playOrder = GetOrder();
        if (playOrder.Count == 0)
        {
            return null;
        }

        int next = (position + 1) % playOrder.Count;
        for (int step = 1; step <= playOrder.Count; step++)
        {
            int p = (position + step) % playOrder.Count;
            if (maps[playOrder[p]].Playable(false, false, medley))
            {
                next = p;
                break;
            }
        }

        position = next;
        currentMap = playOrder[next];
        Map map = maps[currentMap];
        SceneLoader.LoadSceneByName(map.scenePath);
        return map;
    }

    /// <summary>
    /// The match is over: the win screen loads.
    /// </summary>
    public void End()
    {
        SceneLoader.LoadSceneByName(winner);
    }

    /// <summary>
    /// The current play order, or the maps in list order when none has been made for these maps.
    /// </summary>
    List<int> GetOrder()
    {
        if (order == null || order.Count != maps.Count)
        {
            order = new List<int>();
            for (int i = 0; i < maps.Count; i++)
            {
                order.Add(i);
            }
            position = -1;
        }
        return order;
    }
}
