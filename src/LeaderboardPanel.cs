using System;
using System.Collections.Generic;
using GameSparks.Api.Responses;
using TMPro;
using UnityEngine;

/// <summary>
/// One row of a Break the Targets leaderboard: rank, name and time of one entry. An empty row
/// (null entry) shows nothing.
/// </summary>
public class LeaderboardPanel : MonoBehaviour
{
    public TMP_Text rankText;
    public TMP_Text nameText;
    public TMP_Text timeText;

    public void Populate(LeaderboardDataResponse._LeaderboardData entry)
    {
        if (entry == null)
        {
            Clear();
            return;
        }
        Show(entry.JSONData);
    }

    public void PopulateAroundMe(AroundMeLeaderboardResponse._LeaderboardData entry)
    {
        if (entry == null)
        {
            Clear();
            return;
        }
        Show(entry.JSONData);
    }

    /// <summary>
    /// Entries carry the board's "rank" and "userName" and the "Time" sent with the score, in
    /// hundredths of a second.
    /// </summary>
    private void Show(IDictionary<string, object> data)
    {
        object value;
        SetText(rankText, data.TryGetValue("rank", out value) && value != null ? Convert.ToInt64(value).ToString() : string.Empty);
        SetText(nameText, data.TryGetValue("userName", out value) && value != null ? value.ToString() : string.Empty);
        SetText(timeText, data.TryGetValue("Time", out value) && value != null ? TimeHelper.GetTimeString(Convert.ToInt32(value)) : string.Empty);
    }

    private void Clear()
    {
        SetText(rankText, string.Empty);
        SetText(nameText, string.Empty);
        SetText(timeText, string.Empty);
    }

    private static void SetText(TMP_Text text, string value)
    {
        if (text)
        {
            text.text = value;
        }
    }
}
