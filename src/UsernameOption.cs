using UnityEngine;

/// <summary>
/// The username field of the options menu. It shows the saved name; backing out of the options
/// sends a changed name to GameSparks and keeps it in the save.
/// </summary>
public class UsernameOption : RoomCode
{
    void Start()
    {
        if (input)
        {
            input.text = SaveData.GetString("username");
            text = input.text;
        }
    }

    /// <summary>
    /// Same rule as the first-time username screen. An empty field keeps the old name.
    /// </summary>
    public void SetGamesparksName()
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        try
        {
            if (!text.Equals(SaveData.GetString("username")))
            {
                GameSparksManager.instance.ChangeUsername(text);
                GameSparksManager.SetName(text);
            }

            SaveData.Set("username", text);
        }
        catch (System.Exception e)
        {
            Debug.LogError("Failed to set gamesparks name. " + e);
        }
    }
}
