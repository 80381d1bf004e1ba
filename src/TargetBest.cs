using System;

/// <summary>
/// Best Break the Targets time for one map: the scene name and the time in hundredths of a second.
/// </summary>
[Serializable]
public class TargetBest
{
    public string map;
    public int clearTime;

    public TargetBest(int clearTime, string map)
    {
        this.clearTime = clearTime;
        this.map = map;
    }
}
