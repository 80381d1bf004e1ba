/*
 * Tracks Steam achievements and the Steam stats behind them from one component that lives across
 * scene loads. Start fills two tables keyed by achievement display name: one gives the stat value
 * needed to unlock, the other gives the Steam stat name. It then loads the Steam achievement list
 * and requests stats. Gameplay code calls TriggerAchievement, IncrementAchievement or
 * CheckAchievement, directly or through the game-end, round-end and level-up check methods, and
 * each of these indexes the tables by name. If Steam setup throws, a static flag makes those three
 * methods return early.
 */
using UnityEngine;
using System.Collections.Generic;
using Facepunch;
using Facepunch.Steamworks;
using UnityEngine.SceneManagement;

public class AchievementManager : MonoBehaviour {

    /// <summary>
    /// Claimed by the first manager to wake. Any later copy finds it taken and destroys itself in
    /// Awake.
    /// </summary>
    public static AchievementManager instance = null;
    /// <summary>
    /// Maps an achievement name to the stat value at or above which it unlocks. Several names can
    /// share one stat with different thresholds: Pilot's License needs 10, Certified Skydog 20 and
    /// True Treadnaut 30, all on highestLevel.
    /// </summary>
    protected Dictionary<string, int> achievementThresholdIndex;
    /// <summary>
    /// Maps an achievement name to the Steam stat that drives it. Both tables must hold the same
    /// names, because the check methods index both.
    /// </summary>
    protected Dictionary<string, string> achievementNameToSteamStat;
    /// <summary>
    /// Filled in InitializeFromServer, and its count is logged once loading is done.
    /// </summary>
    private List<Facepunch.Steamworks.Achievement> steamAchievementList;
    /// <summary>
    /// Static, so once a failed Steam setup sets it, it stays set for every manager for the rest of
    /// the process.
    /// </summary>
    public static bool disableAchievements = false;

    void Awake()
    {
        // A copy returns here before claiming the instance or being marked to survive scene loads,
        // so the existing manager is left as it was.
        if (DestroyIfCopy()) return;

        instance = this;

        /* This doesn't get you very far, because when you call DontDestroyOnLoad,
         * all *ACTIVE CHILD* objects will be put into the new DDOL scene with you also.
         * So if your GC is the active object it will be fine.
         */
        DontDestroyOnLoad(this.gameObject);
    }

    // Use this for initialization
    void Start()
    {
        // Must exist before InitializeFromServer, called at the end of Start, adds to it.
        steamAchievementList = new List<Facepunch.Steamworks.Achievement>();
        // Popoff Pauper unlocks at 1 and Popoff Prince at 1000, and both are counted on the
        // popoffs stat in the table below.
        achievementThresholdIndex = new Dictionary<string, int>
        {
            {"Tranquil Skies",1 },
            {"Internaut",1 },
            {"Netplay Warrior",100},
            {"To the Moon!",1 },
            {"Participant", 40 },
            {"Olympian", 40 },
            {"Contender", 40 },
            {"Air Legs", 7 },
            {"Economical", 1 },
            {"Leviathan",1},
            {"Pilot's License", 10 },
            {"Certified Skydog", 20},
            {"True Treadnaut", 30 },
            {"Dream Surveyor", 1 },
            { "Breaking Waves", 1},
            {"Sunk Cost", 1 },
            {"Artillery Rocket Scientist", 1 },
            {"Double Bubbies", 1 },
            {"Dumpster Dunk", 1 },
            {"Greazy Pete", 1 },
            {"Phynessed", 100 },
            {"Spirit Seer", 1 },
            {"Popoff Pauper", 1 },
            {"Popoff Prince", 1000 },
            {"DONT TREAD ON ME", 100},
            {"No Mercy", 1 },
            {"Lunar Lambo", 1 },
            {"Stop Worrying and Love the Ball", 1 },
            {"Snow Problem", 1},
            {"Centrifugal Flex", 1},
        };
        // Keys must match the threshold table exactly, including case and punctuation. Otherwise
        // the lookups throw inside the callers' try blocks and are only logged.
        achievementNameToSteamStat = new Dictionary<string, string>
        {
            {"Tranquil Skies", "tranquilSkies"},
            {"Internaut", "onlineWins"},
            {"Netplay Warrior", "onlineWins"},
            {"To the Moon!", "toTheMoon"},
            {"Participant", "targetTestPlacements"},
            {"Olympian", "targetTestGolds"},
            {"Contender", "targetTestSilvers"},
            {"Air Legs","airTime" },
            {"Economical","multiKill" },
            {"Leviathan","leviathan" },
            {"Pilot's License","highestLevel" },
            {"Certified Skydog","highestLevel" },
            {"True Treadnaut","highestLevel" },
            {"Dream Surveyor","dreamSurveyor" },
            { "Breaking Waves", "breakingWaves" },
            {"Sunk Cost","sunkCost" },
            {"Artillery Rocket Scientist","artilleryRocketScientist" },
            {"Double Bubbies","onlineDuoWins" },
            {"Dumpster Dunk","dumpsterDunks" },
            {"Greazy Pete","skipKills" },
            {"Phynessed","physicsKills" },
            {"Spirit Seer","afterlifeClashes" },
            {"Popoff Pauper","popoffs" },
            {"Popoff Prince","popoffs" },
            {"DONT TREAD ON ME","squashes"},
            {"No Mercy","babySquashes" },
            {"Lunar Lambo","lunarLambos" },
            {"Stop Worrying and Love the Ball", "scienceBallCowboyKills" },
            {"Snow Problem", "nauticalMineKills" },
            {"Centrifugal Flex", "centrifugalFlexes"}
        };
        // Called last in Start, so both tables already exist when Steam is queried.
        InitializeFromServer();
    }

    // Update is called once per frame
    void Update () {
		
	}
    //make sure there's only one manager in the scene, destroy if there's another
    private bool DestroyIfCopy()
    {
        // The first manager to run claims the slot and is kept.
        if(instance == null)
        {
            instance = this;
            return false;
        }
        // Any other object that finds the slot taken destroys its whole GameObject and returns
        // true, so Awake stops.
        if (instance != this)
        {
            Destroy(gameObject);
            return true;
        }
        // Reached when this object already holds the slot.
        return false;
    }
    public void InitializeFromServer()
    {
        // Any exception thrown while touching the Steam client lands in the catch below, which
        // sets the disable flag.
        try
        {
            // An invalid client logs and returns without setting the disable flag. The return also
            // skips the analytics event at the end of the method.
            bool steamInvalid = (Facepunch.Steamworks.Client.Instance.IsValid == false);
            if (steamInvalid)
            {
                Debug.LogError("Steam client instance is not valid!");
                return;
            }
            foreach (Achievement a in Facepunch.Steamworks.Client.Instance.Achievements.All)
            {
                steamAchievementList.Add(a);

            }
            Debug.Log("Added steam achievements: number: " + steamAchievementList.Count);

            // Requests the user's stats from Steam. IncrementAchievement later reads them with
            // GetInt.
            Facepunch.Steamworks.Client.Instance.Stats.UpdateStats();
        }
        catch(System.Exception exp)
        {
            Debug.Log("STEAM CLIENT OR DLLS DO NOT EXIST");
            disableAchievements = true;
        }
        // Reports whether Steam setup succeeded. It is reached after a success or a caught
        // exception, but not after the invalid-client return above.
        GameManager.AnalyticsEvent("SteamUser", new Dictionary<string, object>() { { "isSteamUser", !disableAchievements } });
    }
    /// <summary>
    /// use only for testing!
    /// </summary>
    void ResetSteam()
    {
        Facepunch.Steamworks.Client.Instance.Stats.ResetAll(true);
    }
    /// <summary>
    /// Unlocks the named achievement outright, then writes value into its mapped stat with Set,
    /// which replaces the stored number instead of adding to it.
    /// </summary>
    public void TriggerAchievement(string achievementString, int value = 1, PlayerData recievingPlayer = null)
    {
        // A null player passes Valid; a bot, or a player whose mine flag is false, is skipped.
        if (disableAchievements || !Valid(recievingPlayer))
            return;
        try
        {
            Facepunch.Steamworks.Client.Instance.Achievements.Trigger(achievementString);
            // Runs only if Trigger did not throw. An unknown name throws at this dictionary lookup
            // and the error is logged.
            PutServerAchievementData(achievementNameToSteamStat[achievementString], value);
        }
        catch(System.Exception exp)
        {
            Debug.LogError(exp.ToString() + exp.StackTrace);
        }
    }

    /// <summary>
    /// Adds incrementAmount to the mapped stat, and unlocks the achievement when the stored value
    /// plus the increment reaches the threshold. For example, a stored 99 onlineWins plus 1 reaches
    /// Netplay Warrior's 100.
    /// </summary>
    public void IncrementAchievement(string achievementString,int incrementAmount = 1, bool saveToServer = true, PlayerData recievingPlayer = null)
    {

        if (disableAchievements || !Valid(recievingPlayer))
            return;
        try
        {
            string statRef = achievementNameToSteamStat[achievementString];
            int statValue = Facepunch.Steamworks.Client.Instance.Stats.GetInt(statRef);
            // The sum is compared before the Add below, so the check sees the value the stat is
            // about to have.
            if (statValue + incrementAmount >= achievementThresholdIndex[achievementString])
            {
                Facepunch.Steamworks.Client.Instance.Achievements.Trigger(achievementString);
            }
            // With saveToServer false the threshold is still checked, but the stat is left
            // unchanged.
            if (saveToServer)
            {
                bool serverUpload = Facepunch.Steamworks.Client.Instance.Stats.Add(statRef, incrementAmount);
                

            }
        }
        catch(System.Exception exp)
        {
            Debug.LogError(exp.ToString() + exp.StackTrace);
        }

    }

    /// <summary>
    /// Compares an absolute value the caller already knows against the threshold. It unlocks and
    /// stores the value only when the threshold is met and Steam reports the achievement still
    /// locked; otherwise it stores the value only when alwaysUpdate is set.
    /// </summary>
    public void CheckAchievement(string achievementString, int statValue, bool alwaysUpdate = false, PlayerData recievingPlayer = null)
    {
        if (disableAchievements || !Valid(recievingPlayer))
            return;

        try
        {
            bool steamInvalid = (Facepunch.Steamworks.Client.Instance.IsValid == false);
            if (steamInvalid)
            {
                Debug.LogError("Steam client instance is not valid!");
                return;
            }
            // Find returns the Steam achievement, whose State is true once earned, so an already
            // earned achievement falls through to the alwaysUpdate branch.
            if(statValue >= achievementThresholdIndex[achievementString] && !(Facepunch.Steamworks.Client.Instance.Achievements.Find(achievementString).State))
            {
                Facepunch.Steamworks.Client.Instance.Achievements.Trigger(achievementString);
                PutServerAchievementData(achievementNameToSteamStat[achievementString], statValue);
            }
            else if (alwaysUpdate)
            {
                PutServerAchievementData(achievementNameToSteamStat[achievementString], statValue);
            }

        }
        catch(System.Exception exp)
        {
            Debug.LogError(exp.ToString() + exp.StackTrace);
        }

    }
    /// <summary>
    /// Null means the call is not tied to a player and is allowed. Otherwise only a non-bot player
    /// whose mine flag is set counts.
    /// </summary>
    public bool Valid(PlayerData data)
    {
        if (data == null)
            return true;
        if (data.bot)
            return false;

        return data.mine;
    }
    /// <summary>
    /// Callers pass absolute values, because Set overwrites the stat instead of adding to it.
    /// </summary>
    public void PutServerAchievementData(string statString, int statValue)
    {
        bool statsInvalid = (Facepunch.Steamworks.Client.Instance.IsValid == false);
        if (statsInvalid)
        {
            Debug.LogError("Steam client instance is not valid!");
            return;
        }
        Facepunch.Steamworks.Client.Instance.Stats.Set(statString, statValue);

    }
    /// <summary>
    /// At most one zone branch matches. It unlocks that zone's achievement when a local player uses
    /// the character ID checked there, and later loops test every active player for the remaining
    /// achievements.
    /// </summary>
    public void GameEndAchievementChecks()
    {
        if(GameManager.currentPlaylist.GetCurrentLevel().zone==Map.Zone.RustValley)
        {
            // A flag is used instead of triggering inside the loop, so several matching local
            // players still cause only one trigger.
            bool isPlayingOwner = false;
            foreach (PlayerData d in GameManager.instance.activePlayers)
            {
                if(d.character.characterID == 0 && d.mine)
                {
                    isPlayingOwner = true;
                }
            }
            if(isPlayingOwner)
            TriggerAchievement("Tranquil Skies");
        }
        else if (GameManager.currentPlaylist.GetCurrentLevel().zone == Map.Zone.Dreamland)
        {
            bool isPlayingOwner = false;
            foreach (PlayerData d in GameManager.instance.activePlayers)
            {
                if (d.character.characterID == 3 && d.mine)
                {
                    isPlayingOwner = true;
                }
            }
            if (isPlayingOwner)
                TriggerAchievement("Dream Surveyor");
        }
        else if (GameManager.currentPlaylist.GetCurrentLevel().zone == Map.Zone.Tankorage)
        {
            bool isPlayingOwner = false;
            foreach (PlayerData d in GameManager.instance.activePlayers)
            {
                if (d.character.characterID == 1 && d.mine)
                {
                    isPlayingOwner = true;
                }
            }
            if (isPlayingOwner)
                TriggerAchievement("Sunk Cost");
        }
        else if (GameManager.currentPlaylist.GetCurrentLevel().zone == Map.Zone.Tankyo)
        {
            bool isPlayingOwner = false;
            foreach (PlayerData d in GameManager.instance.activePlayers)
            {
                if (d.character.characterID == 2 && d.mine)
                {
                    isPlayingOwner = true;
                }
            }
            if (isPlayingOwner)
                TriggerAchievement("Breaking Waves");
        }
        // Unlike the zone checks, this loop triggers once per matching local player, whatever the
        // zone.
        foreach (PlayerData p in GameManager.instance.activePlayers)
        {

            if(p.character.characterID == 4 && p.mine)
            {
                TriggerAchievement("To the Moon!");
            }
            // Requires exactly four active players, teams on, and this local player winning.
            if(p.mine && p.IsWinner() && ModManager.TeamsActive() && GameManager.instance.activePlayers.Count==4)
            {
                // Counts the other active players on the winner's team. Zero means nobody shared
                // that team.
                int teammates = 0;
                foreach(PlayerData p2 in GameManager.instance.activePlayers)
                {
                    if(p2!=p && p.team == p2.team)
                    {
                        teammates++;
                    }
                }
                if (teammates == 0)
                {
                    TriggerAchievement("Leviathan");
                }
            }
        }
        foreach(PlayerData p in GameManager.instance.activePlayers)
        {
            if (p.IsWinner() && p.mine && ModManager.PlayingAstronauts())
            {
                UnityEngine.Debug.LogError("LAMBO");
                TriggerAchievement("Lunar Lambo");
            }
        }
        if (NetworkManager.Online())
        {
            foreach (PlayerData p in GameManager.instance.activePlayers)
            {
                if (p.photonView.isMine && p.IsWinner())
                {
                }
            }
            if (NetworkManager.currentPlayerMode == NetworkManager.PlayerMode.TwoVTwo)
            {
            }
            
        }
        
    }

    /// <summary>
    /// Floors the longest hangtime before comparing. 7.9 becomes 7 and meets Air Legs' threshold of
    /// 7, while 6.99 becomes 6 and does not.
    /// </summary>
    public void RoundEndAchievementChecks()
    {
        foreach (PlayerData p in GameManager.instance.activePlayers)
        {
            if (p.mine)
            {
                CheckAchievement("Air Legs", Mathf.FloorToInt(p.stats[PlayerData.Stat.longestHangtime]));
            }
        }
    }
    /// <summary>
    /// With newLevel 25, Pilot's License and Certified Skydog unlock if still locked, while True
    /// Treadnaut's 30 is not reached.
    /// </summary>
    public void levelupAchievementChecks(int newLevel)
    {
        CheckAchievement("Pilot's License", newLevel);
        CheckAchievement("Certified Skydog", newLevel);
        // Passing alwaysUpdate writes highestLevel on every level-up. The first two calls write it
        // only when they newly unlock.
        CheckAchievement("True Treadnaut", newLevel, true);
    }

}
