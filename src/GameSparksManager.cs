/*
 * Keeps one persistent Unity object that talks to the GameSparks backend. When the service reports
 * it is available, the object runs device authentication; on success it requests the newest
 * version property and tries Steam linking, and a successful Steam link then requests the player's
 * own entry on the "onlineBoard" leaderboard to read their win counts. The player ID and display
 * name live in static fields shared through static getters. Leaderboard results fill public lists
 * that callers read once the matching coroutine's flag turns false. Scores and online match
 * results are sent as log events whose callbacks only log the outcome.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

public class GameSparksManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first instance; any later copy destroys itself.
    /// </summary>
    public static GameSparksManager instance;
    /// <summary>
    /// Empty until device auth or Steam linking succeeds, each overwriting it. fetchAroundMeBoard
    /// compares leaderboard rows against it to find the player's own entry.
    /// </summary>
    private static string ID = string.Empty;
    /// <summary>
    /// Written by SetName, device auth and Steam linking, so whichever runs last decides the value.
    /// </summary>
    static string name = string.Empty;

    public string displayNameInput;
    public bool changeUserDetails;

    /// <summary>
    /// Works with changeUserDetails in Update so a raised request is sent at most once before
    /// readiness is restored.
    /// </summary>
    private bool readyToSubmitRegistration = true;
    /// <summary>
    /// True from FetchBoardTrigger until the leaderboard callback finishes, on success or error.
    /// fetchBoard yields while it stays true.
    /// </summary>
    public bool fetchingBoardFlag = false;
    public bool fetchingEntryBoardFlag = false;

    public List<LeaderboardDataResponse._LeaderboardData> loadedBoard = new List<LeaderboardDataResponse._LeaderboardData>();
    public List<AroundMeLeaderboardResponse._LeaderboardData> loadedAroundMeBoard = new List<AroundMeLeaderboardResponse._LeaderboardData>();

    /// <summary>
    /// Stays -1 until the player's row is found. Once found, a failed parse makes TryParse store 0.
    /// </summary>
    private int fetchedWins = -1;
    /// <summary>
    /// Starts at 0, so unlike fetchedWins it cannot show that nothing was fetched yet.
    /// </summary>
    private int fetchedGoldRoomWins = 0;

    string myCountry = string.Empty;

    string versionString;

    /// <summary>
    /// The duplicate returns before subscribing, so only the surviving instance handles
    /// GameSparksAvailable. DontDestroyOnLoad keeps that instance across scene loads.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
            return;
        }
        Debug.Log("gameSparks Manager Start");

        GS.GameSparksAvailable += GsServiceHandler;

    }

    /// <summary>
    /// Asks for one entry around the player with updateWins set, so the result fills fetchedWins
    /// and fetchedGoldRoomWins.
    /// </summary>
    public void FetchWins()
    {
        FetchAroundMeBoardTrigger("onlineBoard", 1, true);
    }

    // Use this for initialization
    void Start()
    {

    }

    public static void SetName(string s)
    {
        name = s;
    }

    public static string GetName()
    {
        return name;
    }

    public static string GetID()
    {
        return ID;
    }

    /// <summary>
    /// Reads "versionNumber" from the "newestVersion" property. On error versionString keeps its
    /// previous value, which is null if no fetch has succeeded.
    /// </summary>
    void FetchVersion()
    {
        new GetPropertyRequest().SetPropertyShortCode("newestVersion").Send((response) =>
        {
            if (!response.HasErrors)
            {
                Debug.Log("Fetched version successfully!");
                string value = response.Property.GetString("versionNumber");
                Debug.Log(value);
                versionString = value as string;
            }
            else
            {
                Debug.Log("Failed to fetch version");
                Debug.Log(response.Errors.JSON.ToString());
            }
        });
    }

    /// <summary>
    /// Every call with available set to true restarts the whole chain: device auth, then version
    /// fetch, Steam link and win fetch.
    /// </summary>
    void GsServiceHandler(bool available)
    {
        Debug.Log("private void gamesparks");
        if (!available)
            Debug.LogError("gs service connection lost");
        else
        {
            RunDeviceAuth();
            Debug.Log("running device auth");
        }


    }
    // Update is called once per frame
    void Update()
    {
        // changeUserDetails acts as a one-frame trigger. Frame 1: both flags true, so ChangeUser
        // runs and both become false. Frame 2: the else branch restores readiness. If the flag is
        // raised again while readiness is false, the else branch clears it without sending.
        if (changeUserDetails == true && readyToSubmitRegistration == true)
        {
            ChangeUser();
            readyToSubmitRegistration = false;
            changeUserDetails = false;
        }
        else
        {
            changeUserDetails = false;
            readyToSubmitRegistration = true;
        }

    }

    void ChangeUser()
    {
        new GameSparks.Api.Requests.ChangeUserDetailsRequest()
         .SetDisplayName(displayNameInput)
         .Send((response) => {

             if (!response.HasErrors)
             {
                 Debug.Log("New display name: " + displayNameInput);
             }
             else
             {
                 Debug.Log("Change user error! \n " + response.Errors.JSON.ToString());
             }
         });
    }

    /// <summary>
    /// Sends the given name directly, without going through the Update trigger or
    /// displayNameInput's value.
    /// </summary>
    public void ChangeUsername(string name)
    {
        new ChangeUserDetailsRequest().SetDisplayName(name).Send((response) =>
        {
            if (!response.HasErrors)
            {
                Debug.Log("New display name: " + displayNameInput);
            }
            else
            {
                Debug.Log("Change user error! \n " + response.Errors.JSON.ToString());
            }
        });
    }

    /// <summary>
    /// Uses SteamManager.instance.sessionTicket, so the Steam manager must exist and hold a ticket
    /// first. On success ID and name are replaced by the Steam-linked account's values before
    /// FetchWins runs, so the win lookup matches that account.
    /// </summary>
    public void RunSteamAuth()
    {
        Debug.Log("Steam check...");
        new SteamConnectRequest().SetSessionTicket(SteamManager.instance.sessionTicket).SetSwitchIfPossible(true).SetSyncDisplayName(true).Send((response) =>
        {
            if (!response.HasErrors)
            {
                Debug.Log("Steam linked: UserID: " + response.UserId);
                ID = response.UserId;
                Debug.Log("Display Name: " + response.DisplayName);
                name = response.DisplayName;
                Debug.Log("New account: " + response.NewPlayer);

                FetchWins();
            }
            else
            {
                Debug.Log("Error linking steam account \n " + response.Errors.JSON.ToString());
            }
        });
    }

    /// <summary>
    /// Steam linking and the version fetch are started only after device auth succeeds. On error
    /// the chain stops here and ID keeps its previous value.
    /// </summary>
    void RunDeviceAuth()
    {
        Debug.Log("starting device auth");
        new DeviceAuthenticationRequest().Send((response) =>
        {
            if (!response.HasErrors)
            {

                Debug.Log("Device auth linked: UserID: " + response.UserId);
                ID = response.UserId;
                name = response.DisplayName;
                FetchVersion();

                //begin authing with steam if able
                RunSteamAuth();
            }
            else
            {
                Debug.Log("Error linking device auth \n " + response.Errors.JSON.ToString());
            }
        });
    }

    /// <summary>
    /// Shared static callback used by every SubmitScore call. It only logs.
    /// </summary>
    static Action<LogEventResponse> SubmitScoreResponse = (response) =>
    {
        if (!response.HasErrors)
        {
            Debug.Log("Submitted score successfully!");
        }
        else
        {
            Debug.Log(response.Errors.JSON.ToString());
        }
    };

    /// <summary>
    /// Tags the time with the active scene name and the selected single-player character, so one
    /// "LeaderEvent" event carries all three.
    /// </summary>
    public void SubmitScore(int fedTime)
    {
        Debug.Log("submittingScore");
        new LogEventRequest().SetEventKey("LeaderEvent")
            .SetEventAttribute("Time", fedTime)
            .SetEventAttribute("Map", SceneManagerHelper.ActiveSceneName)
            .SetEventAttribute("Character", SinglePlayerPanel.singlePlayerChar)
            .Send(SubmitScoreResponse);
    }

    static Action<LogEventResponse> OnlineRetirementResponse = (response) =>
    {
        if (!response.HasErrors)
        {
            Debug.Log("Submitted online game data successfully!");
        }
        else
        {
            Debug.Log(response.Errors.JSON.ToString());
        }
    };

    /// <summary>
    /// A gold-room win counts only when the game was won. (false, true) sends 0 and 0, while (true,
    /// true) sends 1 and 1. gamesPlayed is 1 on every call.
    /// </summary>
    public void SubmitOnlineGameComplete(bool wonGame, bool goldRoom)
    {
        int wonGameVal = 0;
        int goldRoomVal = 0;

        if (wonGame)
        {
            wonGameVal = 1;
            if (goldRoom)
            {
                goldRoomVal = 1;
            }
        }

        Debug.Log("submittingOnlineWrap");
        new LogEventRequest().SetEventKey("onlineGameComplete")
        .SetEventAttribute("gameWin", wonGameVal)
        .SetEventAttribute("goldRoomWin", goldRoomVal)
        .SetEventAttribute("gamesPlayed", 1)
        .Send(OnlineRetirementResponse);
    }

    public void FetchBoardTrigger(string boardID)
    {
        // Raised before the coroutine starts, so the coroutine's wait loop sees it set even if it
        // is checked right away.
        fetchingBoardFlag = true;
        StartCoroutine(fetchBoard(boardID));
    }

    /// <summary>
    /// Clears loadedBoard, then asks for 9 entries. The coroutine yields one frame at a time until
    /// the callback clears the flag, so a caller can yield on it. On error the flag still clears
    /// and the list stays empty.
    /// </summary>
    public IEnumerator fetchBoard(string boardString)
    {
        loadedBoard.Clear();
        Debug.Log(boardString);
        new LeaderboardDataRequest().SetLeaderboardShortCode(boardString).SetEntryCount(9).Send((response) =>
        {
            Debug.Log("Fetching leaderboard...");
            if (!response.HasErrors)
            {
                Debug.Log("Fetched board successfully!");
                foreach (LeaderboardDataResponse._LeaderboardData entry in response.Data)
                {

                    loadedBoard.Add(entry);
                    Debug.Log("loaded " +
                        entry.JSONData["Time"]);
                }

                fetchingBoardFlag = false;
            }
            else
            {
                Debug.Log(response.Errors.JSON.ToString());
                fetchingBoardFlag = false;
            }
        });
        while (fetchingBoardFlag == true) yield return null;
    }
    /// <summary>
    /// myCountry stays empty until a request succeeds, and a failed request keeps the older value.
    /// </summary>
    public void FetchLocation()
    {
        Debug.Log("Retrieving location...");
        new AccountDetailsRequest().Send((response) =>
        {
            if (!response.HasErrors)
            {
                myCountry = response.Location.Country;
                Debug.Log("Retrieved location successfully: " + myCountry);
            }
            else
            {
                Debug.Log(response.Errors.JSON.ToString());
            }
        });
    }

    public void FetchAroundMeBoardTrigger(string boardID, int users, bool updateWins = false)
    {
        // Shared by every around-me fetch, so a second trigger starting before the first callback
        // finishes uses the same flag and the same list.
        fetchingEntryBoardFlag = true;
        StartCoroutine(fetchAroundMeBoard(boardID, users, updateWins));
    }

    /// <summary>
    /// users sets how many entries the request returns around the player. With updateWins, each
    /// entry is stored and the entry whose UserId equals ID supplies both win counts, parsed from
    /// the string form of its JSON values.
    /// </summary>
    public IEnumerator fetchAroundMeBoard(string boardString, int users, bool updateWins)
    {
        loadedAroundMeBoard.Clear();
        Debug.Log("retrieving board entry for " + boardString);

        new AroundMeLeaderboardRequest().SetLeaderboardShortCode(boardString).SetEntryCount(users).Send((response) =>
        {
            Debug.Log("Fetching leaderboard entry...");
            if (!response.HasErrors)
            {
                Debug.Log("Fetched board entry successfully!");
                if (updateWins == true)
                {
                    foreach (AroundMeLeaderboardResponse._LeaderboardData entry in response.Data)
                    {

                        loadedAroundMeBoard.Add(entry);
                        if (entry.UserId == ID)
                        {
                            Int32.TryParse(entry.JSONData["gameWin"].ToString(), out fetchedWins);
                            Debug.Log("wins: " + fetchedWins);

                            Int32.TryParse(entry.JSONData["goldRoomWin"].ToString(), out fetchedGoldRoomWins);
                            Debug.Log("gold room wins: " + fetchedGoldRoomWins);
                        }

                    }
                }
                else
                {
                    foreach (AroundMeLeaderboardResponse._LeaderboardData entry in response.Data)
                    {

                        loadedAroundMeBoard.Add(entry);
                    }
                }
                fetchingEntryBoardFlag = false;
            }
            else
            {
                Debug.Log(response.Errors.JSON.ToString());
                fetchingEntryBoardFlag = false;
            }
        });
        while (fetchingEntryBoardFlag == true) yield return null;
    }

    /// <summary>
    /// GS.ShutDown is called only in built players. In the editor the session is left running on
    /// quit.
    /// </summary>
    private void OnApplicationQuit()
    {
        if (!Application.isEditor)
        {
            GS.ShutDown();
        }
    }

    //accessors
    public int playerWins
    {
        get
        {
            return fetchedWins;
        }
    }

    public int goldWins
    {
        get
        {
            return fetchedGoldRoomWins;
        }
    }
    public string version
    {
        get
        {
            return versionString;
        }
    }

    public string country
    {
        get
        {
            return myCountry;
        }
    }
}
